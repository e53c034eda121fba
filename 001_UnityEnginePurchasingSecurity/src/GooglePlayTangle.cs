namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle
    {
        private static byte[] data = System.Convert.FromBase64String("8Xjg4V1Z3CdGS3LegJlG8LRIyYWTQoszye33XdS2ypU9E520AQELrkwp+u1bd0KlOTkXd/A48/3QNJMeuozLRKenvmiKcP8Dg4hY80gjWRpva71f80vS9+wipmaAEwvAN6Rg23LAQ2ByT0RLaMQKxLVPQ0NDR0JBqbyOPbiunKv5MYQtI1Cl7VgYyy4plDCp22NL5lZoS5IKPMUd0snFz71vSqyh1HQq76sN1sEy04qFekVYyGgAE4QBj1YptRZaZN2bv3FmTyT/C/ewDy3EpuajyboM8G45TWhBVpoCh519ixvC5uKQGGS+3p2fMwrRI+LmGBxeGpeCJiGJNyHqHyHxtx/AQ01CcsBDSEDAQ0NCzIoAW2IahczRz85dh4cFV0BBQ0JD");
        private static int[] order = new int[] { 5,8,10,10,10,5,12,11,9,10,12,13,13,13,14 };
        private static int key = 66;

        /// <summary>
        /// Recomputes on every call; only the Base64 decoding of the payload happens once, at
        /// static initialisation.
        /// </summary>
        public static byte[] Data() {
        	return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
