/*
 * A Map subclass that holds pin, route and centre-marker data together with display flags for
 * whatever code draws it. The setters of pinData, routesData, markerData and ShowBaseMap raise a
 * property change, but the other flags change without any notification. Clicks are reported
 * through the public PinClick and MapClick delegate fields, and PinClick returns a bool.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Gem2Go
{
    public class MapViewRender : Map
    {
        /// <summary>
        /// A plain field rather than an event, so assigning it replaces any earlier handler.
        /// </summary>
        public MapViewRender.PinClickCallback PinClick;

        public MapViewRender.MapClickCallback MapClick;

        /// <summary>
        /// Starts at a fixed centre with a span of 45 degrees of latitude and longitude; the other
        /// constructor passes the caller's span to the base Map instead.
        /// </summary>
        public MapViewRender(bool hasBaseMap)
        {
            this._hasBaseMap = hasBaseMap;
            this.MoveToRegion(new MapSpan(new Position(48.0514, 14.4243), 45, 45));            
        }

        public MapViewRender(bool hasBaseMap, MapSpan span) : base(span)
        {
            this._hasBaseMap = hasBaseMap;
        }

        public delegate void MapClickCallback(object sender, EventArgs e);

        public delegate bool PinClickCallback(object sender, EventArgs e);

        public delegate bool tapped(object sender, EventArgs e);

        private List<mapViewDataPin> _pinData;
        public List<mapViewDataPin> pinData
        {            
            get
            {
                return _pinData;
            }
            set
            {
                this._pinData = value;
                //let xamarin.forms now, that the data has changed. Necassary to re-set Pins.
                OnPropertyChanged("pinData");
            }
        }

        private List<List<mapViewDataPin>> _routesData;
        public List<List<mapViewDataPin>> routesData
        {
            get
            {
                return _routesData;
            }
            set
            {
                this._routesData = value;
                //let xamarin.forms now, that the data has changed. Necassary to re-set Drawables.
                OnPropertyChanged("routesData");
            }
        }

        private mapViewDataPin _markerData;
        public mapViewDataPin markerData
        {
            get
            {
                return _markerData;
            }
            set
            {
                this._markerData = value;
                //let xamarin.forms now, that the data has changed. Necassary to re-set Center Pins.
                OnPropertyChanged("markerData");
            }
        }

        public bool UseMapMarker = false;

        /// <summary>
        /// Auto-properties raise no change notification, so a value set after display is not
        /// announced.
        /// </summary>
        public bool ShowAsStaticMap
        {
            get;
            set;
        }

        public bool IsDisposed
        {
            get;
            set;
        }

        public bool ZoomControlsEnabled
        {
            get;
            set;
        }

        private bool _hasBaseMap;

        /// <summary>
        /// Unlike ShowBaseMap, setting this does not notify listeners.
        /// </summary>
        public bool HasBaseMap
        {
            get
            {
                return _hasBaseMap;
            }
            set
            {
                _hasBaseMap = value;
            }
        }

        private bool _showBaseMap;

        public bool ShowBaseMap
        {
            get
            {
                return _showBaseMap;
            }
            set
            {
                _showBaseMap = value;
                OnPropertyChanged("ShowBaseMap");
            }
        }
    }
}
