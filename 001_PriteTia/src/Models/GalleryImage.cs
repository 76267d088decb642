/*
 * Holds one image in a gallery: its display source, original bytes, name, labels, background
 * colour and display aspect.
 */
using MvvmCross.ViewModels;
using System;
using Xamarin.Forms;

namespace PriteTia.Models
{
    public class GalleryImage : MvxNotifyPropertyChanged
    {
        public string ImageCode { get; set; }

        public Guid ImageId { get; set; }

        public string Name { get; set; }

        public Color Backgroundcolor { get; set; }

        public ImageSource Source { get; set; }

        public byte[] OrgImage { get; set; }

        public string LimitText { get; set; }

        public Aspect Aspect { get; set; }

        /// <summary>
        /// Each instance gets a fresh Guid as its identity and defaults to AspectFill, which fills
        /// the frame and may crop.
        /// </summary>
        public GalleryImage()
        {
            ImageId = Guid.NewGuid();
            Aspect = Aspect.AspectFill;
        }
    }
}
