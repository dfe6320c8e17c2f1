using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gem2go.data.sql;

namespace gem2go.data
{
    /// <summary>
    /// The device's push subscriptions of a municipality: the tags stored locally
    /// (SqlDatabase.gemeindePushList) and their registration at the server (setPush).
    /// </summary>
    public static class gem2goPush
    {
        /// <summary>
        /// Whether the municipality has any push subscription stored.
        /// </summary>
        public static bool hasPushEntryForGnr(int gnr)
        {
            return SqlDatabase.gemeindePushList(gnr).Any();
        }

        /// <summary>
        /// Sends the municipality's stored tags to the server in the background (when the
        /// platform gave a device id). forceOn first subscribes the municipality's general
        /// messages (the default tag: no object, no tile) when that is not stored yet.
        /// </summary>
        public static void SyncPushSettings(int gnr, bool forceOn = false)
        {
            if (gnr <= 0)
                return;
            List<pushTags> tags = SqlDatabase.gemeindePushList(gnr);
            bool subscribe = false;
            if (forceOn && !tags.Any(x => x.Onr == 0 && x.KachelGid == Guid.Empty))
            {
                var tag = new pushTags { Gnr = gnr };
                SqlDatabase.gemeindePushTagAdd(tag);
                tags.Add(tag);
                subscribe = true;
            }
            if (tags.Count == 0 || string.IsNullOrEmpty(Gem2GoHttpConnection.AppDeviceId))
                return;

            var connection = new Gem2GoHttpConnection(gnr, GemeindeData.SprachId, false);
            Task.Run(async () =>
            {
                try
                {
                    await connection.setPush(tags, subscribe, false).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // the next switch to the municipality sends them again
                }
            });
        }
    }
}
