/*
 * Checkable public event entry whose Id, Order and Label are get-only. Only the JSON constructor
 * sets them, and the parameterless constructor leaves them at 0, 0 and null.
 */
using MvvmCross.ViewModels;

namespace PriteTia.Models
{
    public class PublicEventModel : MvxNotifyPropertyChanged
    {
        private bool _ischecked;

        public PublicEventModel()
        {
        }

        public int Id { get; }
        public int Order { get; }
        public string Label { get; }

        public bool IsChecked
        {
            get => _ischecked;
            set => SetProperty(ref _ischecked, value);
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing and matches its parameters to
        /// JSON property names.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public PublicEventModel(int id, int oder, bool ischecked, string label)
        {
            Id = id;
            Order = oder;
            IsChecked = ischecked;
            Label = label;
        }

    }
}
