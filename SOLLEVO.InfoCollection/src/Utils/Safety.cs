using System;

namespace SOLLEVO.InfoCollection.Utils
{
    class Safety
    {
        /// <summary>
        /// Null action or any exception gives false; the exception itself is discarded.
        /// </summary>
        internal static bool TryExecute(Action action)
        {
            if (action == null)
                return false;
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
