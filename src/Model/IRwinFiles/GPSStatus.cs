/*
 * GPS states in the order NO_GPS, NO_FIX, FIX_2D, FIX_3D, so the two fix kinds hold values 2 and
 * 3.
 */
namespace IRwin.Model.IRwinFiles
{
    public enum GpsStatus
    {
        NO_GPS,
        NO_FIX,
        FIX_2D,
        FIX_3D
    }
}
