/*
 * Fault kinds: device connection and state problems, corrupted or missing data, an unavailable
 * storage location, and parse errors.
 */
namespace IRwin.Model.FaultCollection
{
    public enum FaultType
    {
        DEVICE_LOST_CONNECTION,
        CORRUPTED_DATA,
        DEVICE_WRONG_MODE,
        MISSING_DATA,
        DEVICE_NOT_RESPONDING,
        DEVICE_NOT_AVAILABLE,
        DEVICE_WRONG_VERSION,
        DEVICE_BAD_CONFIG,
        STORAGE_LOCATION_UNAVAILABLE,
        PARSE_ERROR_LOCALE_DATA,
        PARSE_ERROR_NO_DATA,
        PARSE_ERROR_NO_DATA_AFTER_FILTER
    }
}
