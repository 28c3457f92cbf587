#region USING

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace belrovio.CoreLibrary
{
    /// <summary>
    /// Abbild der CAS genesisWorld Benutzerdaten.
    /// </summary>
    public class CasGwUserCache
    {
        #region VARIABLES

        /// <summary>
        /// Filled only by UpdateCache in the order public entry, users, groups. FindEntryByName
        /// returns the first match, so that order decides which entry a shared name resolves to.
        /// </summary>
        private List<CasGwUserCacheEntry> _Items = new List<CasGwUserCacheEntry>();

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="CasGwUserCache"/> class.
        /// </summary>
        /// <param name="sessionTicket">The session ticket.</param>
        public CasGwUserCache(string sessionTicket)
        {
            // Loading happens in the constructor, so a new cache already holds at least the public
            // entry, and load errors surface from the constructor.
            UpdateCache(sessionTicket);
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Adds the entry.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userType">Type of the user.</param>
        private void AddEntry(byte[] guid, string userName, string userType)
        {
            _Items.Add(new CasGwUserCacheEntry()
            {
                UserGuid = guid,
                UserName = userName,
                UserType = userType
            });
        }

        /// <summary>
        /// Updates the cache.
        /// </summary>
        /// <param name="sessionTicket">The session ticket.</param>
        public void UpdateCache(string sessionTicket)
        {
            // Cache leeren
            _Items.Clear();

            // "Alle" ist der öffentliche Benutzer und hat keine GGUID
            AddEntry(new byte[16], "Alle (öffentlich)", "U");

            // Benutzer laden
            string sql = @"SELECT GGUID, USERNAME FROM SYSUSER WHERE USERTYPE = 'U'";
            // Records are addressed from 1 to RecordCount. The Empty() guard skips the loop when
            // the query returns no rows.
            var ds = CasGwHelper.CreateDataService(sessionTicket);
            ds.Open(sql, true);
            if (!ds.Empty())
                for (int i = 1; i <= ds.RecordCount; i++)
                {
                    ds.AbsolutePosition = i;
                    // GGUID must come back as byte[]; any other value type throws
                    // InvalidCastException here.
                    AddEntry((byte[])ds["GGUID"], Convert.ToString(ds["USERNAME"]), "U");
                }

            // Gruppen laden
            sql = @"SELECT GGUID, GROUPNAME FROM SYSGROUP WHERE USERTYPE = 'GU'";
            ds = CasGwHelper.CreateDataService(sessionTicket);
            ds.Open(sql, true);
            if (!ds.Empty())
                for (int i = 1; i <= ds.RecordCount; i++)
                {
                    ds.AbsolutePosition = i;
                    AddEntry((byte[])ds["GGUID"], Convert.ToString(ds["GROUPNAME"]), "GU");
                }
        }

        /// <summary>
        /// Findet einen Nutzer anhand seines Namens und gibt den zugeördneten UserCacheEintrag zurück.
        /// </summary>
        /// <param name="userName">Der Name des gesuchten Benutzers</param>
        /// <returns>Der UserCacheEintrag</returns>
        public CasGwUserCacheEntry FindEntryByName(string userName)
        {
            // Comparison is ordinal and ignores case. Returns null when nothing matches, including
            // for a null userName.
            return _Items.Where(e => e.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }
        #endregion
    }
}
