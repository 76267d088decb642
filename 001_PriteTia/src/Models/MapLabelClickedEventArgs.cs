/*
 * Event arguments that carry the map position of a clicked label, fixed at construction and
 * exposed read-only.
 */
using System;
using Xamarin.Forms.GoogleMaps;

namespace PriteTia.Models
{
    public class MapLabelClickedEventArgs : EventArgs
    {
        private readonly Position _position;

        public MapLabelClickedEventArgs(Position position)
        {
            _position = position;
        }

        public Position Position => _position;
    }
}
