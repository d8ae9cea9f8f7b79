// Stand-in for the Alvotor.AppCtrl.AnyDVD library (control of the AnyDVD decryptor program): the program is not installed here.
namespace Alvotor.AppCtrl.AnyDVD
{
    public class AnyDVDDevice
    {
        private static readonly AnyDVDDevice Instance = new AnyDVDDevice();

        private AnyDVDDevice()
        {
        }

        public static AnyDVDDevice GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Always false: the decryptor program is not installed.
        /// </summary>
        public bool Available
        {
            get { return false; }
        }

        /// <summary>
        /// Kept as set.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
