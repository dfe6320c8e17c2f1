/*
 * Defines event arguments for content loading: one class carries only a URL, and the other
 * describes a navigation request, with Target naming the destination view and optional data for
 * it. Every property is a plain auto-property with no checks, so unset ones keep their defaults:
 * 0, false, null or Guid.Empty.
 */
using System;
using gem2go.data;
using gem2go.data.sql;

namespace Gem2Go
{
    internal class LoadContentByUrlEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class LoadContentEventArgs : EventArgs
    {
        /// <summary>
        /// MenuView is the first member and has value 0, so a new instance targets it unless Target
        /// is set.
        /// </summary>
        public enum SwitchTarget { MenuView, GenericView, MapView, WikitudeView, FullscreenFotoView, Intro, HelpOverlay,  GemeindeManage, QrScanner, MySettings, Gem2GoImpressum, SprachenVerwalten, RatingOverlay, KioskView};

        public SwitchTarget Target { get; set; }
        public itemBase SourceItemData { get; set; }
        public mapViewData MapData { get; set; }

        public Gem2GoHttpConnection.Gem2GoFunktion TargetFunktion { get; set; }

        public Gem2GoHttpConnection.Gem2GoFunktion RedirectFunktion { get; set; }

        public int KachelPosition { get; set; }
        public int TypId { get; set; }
        public string TypeIds { get; set; }

        public int LebenslageTypId { get; set; }
        public string LebenslagePageLk { get; set; }
        public string LebenslagePageContentId { get; set; }
        public Guid KachelGid { get; set; }
        public int KachelId { get; set; }
        public bool Schnitzeljagd { get; set; }
        public int SenderOnr { get; set; }        
        public string InstanceId { get; set; }
        public int HnrId { get; set; }
        public bool ShowAdditionalFilter { get; set; }
        public int ProviderId { get; set; }
    }
}
