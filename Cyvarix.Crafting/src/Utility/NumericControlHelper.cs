/*
 * Holds one lazily created shared instance with a single minus flag that changes only through
 * SetMinusClicked.
 */
namespace Cyvarix.Crafting.Utility
{
    public class NumericControlHelper
    {
        private static NumericControlHelper instance;
        /// <summary>
        /// Starts true, so IsMinusClicked reports true before any SetMinusClicked call.
        /// </summary>
        private bool IsMinus = true;

        private NumericControlHelper()
        {
        }

        public static NumericControlHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NumericControlHelper();
                }
                return instance;
            }
        }

        public bool IsMinusClicked()
        {
            return IsMinus;
        }

        public void SetMinusClicked(bool val)
        {
            IsMinus = val;
        }
    }
}
