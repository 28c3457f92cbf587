/*
 * Holds a user's GUID bytes together with name and type.
 */
namespace belrovio.CoreLibrary
{
    public class CasGwUserCacheEntry
    {
        public byte[] UserGuid { get; set; }
        public string UserName { get; set; }
        public string UserType { get; set; }

    }
}
