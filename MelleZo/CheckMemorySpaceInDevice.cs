/*
 * Measures how much space the listed files take by summing FileSize over FCPControler's file list,
 * recomputed on every call. The sum is compared with a warning threshold of 5 GiB (5 × 2^30) and a
 * blocking threshold of 6 GiB. Availablememory turns the same sum into the percentage still free
 * below the warning threshold.
 */
namespace MelleZo
{
    class CheckMemorySpaceInDevice
    {
        static CheckMemorySpaceInDevice _instance = new CheckMemorySpaceInDevice();
        private const long oneGB = 1073741824;
        private long warninglimit = 5 * oneGB;
        private long blockoperationlimit = 6 * oneGB;

        public static CheckMemorySpaceInDevice getInstance()
        {
            if (_instance == null)
            {
                _instance = new CheckMemorySpaceInDevice();
            }

            return _instance;
        }

        public long CurrentUsed()
        {
            long total = 0;
            foreach (InterialFile f in FCPControler.getInstance().getFileListResult())
            {
                total += f.FileSize;
            }
           
            return total;
        }

        public string Availablememory()
        {
            float availablemb;
            long current = CurrentUsed();
            // Percentage of the warning limit still free. With 2.5 GiB used this gives 100 - 50 =
            // 50. Above the limit it goes negative, so 6 GiB gives -20.
            availablemb = 100 - ((float)current*100 / warninglimit);
            if (availablemb >= 100)
                return (100).ToString();
            else
            {
                string text = availablemb.ToString();
                // The text is cut to four characters, so 73.33333 becomes "73.3". The decimal
                // separator follows the current culture.
                return text.Length > 4 ? text.Substring(0, 4) : text;
            }
        }

        public bool Warning()
        {
            if (CurrentUsed() >= warninglimit)
                return true;
            else
                return false;
        }

        public bool FullUsage()
        {
            if (CurrentUsed() >= blockoperationlimit)
                return true;
            else
                return false;
        }
    }
}
