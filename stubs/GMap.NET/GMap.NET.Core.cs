// Stand-in for the GMap.NET map library, written for this project because no registry here
// serves it. It draws no map tiles: the types below only carry the values the project sets
// (coordinates, access mode, tile provider choice) so that the project's code can run.

namespace GMap.NET
{
    /// <summary>
    /// A geographic coordinate in degrees.
    /// </summary>
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; }
        public double Lng { get; }
    }

    /// <summary>
    /// Where tiles would be taken from. The stand-in loads no tiles, so the value is only stored.
    /// </summary>
    public enum AccessMode
    {
        ServerAndCache,
    }

    /// <summary>
    /// Settings shared by every map control in the process.
    /// </summary>
    public sealed class GMapManager
    {
        public static readonly GMapManager Instance = new GMapManager();

        private GMapManager()
        {
        }

        public AccessMode Mode { get; set; } = AccessMode.ServerAndCache;
    }
}

namespace GMap.NET.MapProviders
{
    using System.Net;

    /// <summary>
    /// Identifies a tile source by name. No tiles are requested, so a provider is only a choice
    /// the map remembers.
    /// </summary>
    public abstract class GMapProvider
    {
        protected GMapProvider(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Proxy that tile requests would use. Stored only.
        /// </summary>
        public static IWebProxy WebProxy { get; set; }

        public string Name { get; }
    }

    public sealed class GoogleMapProvider : GMapProvider
    {
        public static readonly GoogleMapProvider Instance = new GoogleMapProvider();

        private GoogleMapProvider() : base("Google Map")
        {
        }
    }

    public sealed class GoogleSatelliteMapProvider : GMapProvider
    {
        public static readonly GoogleSatelliteMapProvider Instance = new GoogleSatelliteMapProvider();

        private GoogleSatelliteMapProvider() : base("Google Satellite Map")
        {
        }
    }

    public sealed class BingHybridMapProvider : GMapProvider
    {
        public static readonly BingHybridMapProvider Instance = new BingHybridMapProvider();

        private BingHybridMapProvider() : base("Bing Hybrid Map")
        {
        }
    }

    public sealed class ArcGIS_World_Street_MapProvider : GMapProvider
    {
        public static readonly ArcGIS_World_Street_MapProvider Instance = new ArcGIS_World_Street_MapProvider();

        private ArcGIS_World_Street_MapProvider() : base("ArcGIS World Street Map")
        {
        }
    }

    public sealed class ArcGIS_World_Topo_MapProvider : GMapProvider
    {
        public static readonly ArcGIS_World_Topo_MapProvider Instance = new ArcGIS_World_Topo_MapProvider();

        private ArcGIS_World_Topo_MapProvider() : base("ArcGIS World Topo Map")
        {
        }
    }
}
