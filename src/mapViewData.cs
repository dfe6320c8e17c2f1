/*
 * Plain data for map content. Serialization covers only the [DataMember] properties of
 * mapViewDataPin, so ClickActionData and ClickInfo are not written.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace Gem2Go
{
    public class mapViewData
    {
        public List<mapViewDataPin> Pins { get; set; }
        public List<mapViewDataPin> Route { get; set; }

    }

    [DataContract]
    public class mapViewDataPin
    {
        public mapViewDataPin()
        {

        }

        public enum PinType
        {
            PinDefault = 0,

            PinMyLocation = 1
        }

        [DataMember]
        public PinType TypeOfPin { get; set; }

        [DataMember]
        public Color PinColor { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public string PinTitle { get; set; }

        [DataMember]
        public string PinDescription { get; set; }

        [DataMember]
        public string PinFoto { get; set; }

        [DataMember]
        public string PinIcon { get; set; }

        [DataMember]
        public string PinIconDesc { get; set; }

        public System.EventArgs ClickActionData { get; set; }
        /// <summary>
        /// Derived: it is true only while ClickActionData is non-null. The empty setter drops any
        /// deserialized value, and because ClickActionData is not serialized, a deserialized pin
        /// reads false.
        /// </summary>
        [DataMember]
        public bool HasClickAction
        {
            get { return ClickActionData != null; }
            set { }
        }
        public string ClickInfo { get; set; }

    }
}
