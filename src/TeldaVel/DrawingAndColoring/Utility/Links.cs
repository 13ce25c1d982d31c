/*
 * Static read-only strings for the package's website, store and contact link targets, plus a store
 * name and version label, readable anywhere without an instance.
 */
namespace TeldaVel.DrawingAndColoring.Utility
{
    public static class Links
    {
        public static readonly string teldaVelWebsiteURL = "http://www.studio.example";
        public static readonly string teldaVelStoreURL = "https://assetstore.unity.com/publishers/00000";
        public static readonly string teldaVelContactUsURL = "http://www.studio.example/contact-us";
        public static readonly string packageURL = "http://package.example/asset";
        public static readonly string storeName = "Unity Asset Store";
        public static readonly string versionCode = "v1.1.6";
    }
}
