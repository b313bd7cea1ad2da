namespace Priralin
{
    public static class BuildInfo
    {
        // Number of the development build (set by the build machine); 0 for a build that is not a development build.
        public static int localVersion = 0;
    }
}
