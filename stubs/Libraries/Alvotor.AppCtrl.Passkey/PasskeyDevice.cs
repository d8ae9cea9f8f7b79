// Stand-in for the Alvotor.AppCtrl.Passkey library (control of the Passkey decryptor program): the program is not installed here.
namespace Alvotor.AppCtrl.Passkey
{
    public class PasskeyDevice
    {
        private static readonly PasskeyDevice Instance = new PasskeyDevice();

        private PasskeyDevice()
        {
        }

        public static PasskeyDevice GetInstance()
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
