/*
 * Replaces NaN with 0 and passes every other double, including infinities, through unchanged.
 */
namespace LORVELOR.Guru.Framework.Base.Extensions
{
    public static class DoubleExtensions
    {
        #region Methods
        public static double CheckNaN(this double value)
        {
            try { return double.IsNaN(value) ? 0 : value; }
            catch { return 0; }
        }
        #endregion
    }
}
