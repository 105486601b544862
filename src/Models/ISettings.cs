/*
 * Contract for user settings: display, download and file-opening flags, language choice, saving
 * options, the gas range, remembered last paths, device, file, map provider and tab, a map speed
 * limit, and the filter configuration. Reset is declared alongside the properties.
 */
using System;
using System.Globalization;
using IRwin.ViewModel;

namespace IRwin.Models
{
    public interface ISettings
    {
        void Reset();

        Boolean LogOnlyInPpm { get; set; }

        Boolean ShowOnlyAvailable { get; set; }
        Boolean ShowDownloadsOnDownloadStart { get; set; }

        Boolean CloseDownloadsOnDownloadCompleted { get; set; }

        Boolean OpenGeneratedFilesInDefaultApplication { get; set; }
        
        Boolean OpenLastDirOnStartup { get; set; }


        CultureInfo Language { get; set; }
        Boolean UseSystemLanguage { get; set; }

        Boolean SaveWithoutHeader { get; set; }
        GasRange GasRange { get; set; }


        Boolean StreamOnlyInPpm { get; set; }


        String LastDownloadPath { get; set; }

        String LastSavedMapPdfPath { get; set; }

        String LastOpenedMapCsvPath { get; set; }

        String LastOpenedFileViewerPath { get; set; }

        String LastOpenedFileLoadPath{ get; set; }


        Int32 LastOpenedFileType { get; set; }

        String LastUsedMapIcon { get; set; }


        String LastDevice { get; set; }

        String LastDataLogFile { get; set; }

        Int32 LastMapProvider { get; set; }


        MainTabs LastTab { get; set; }


        Double MapSpeedLimit { get; set; }


        /// <summary>
        /// Both strategy objects are held together with their parameters, and
        /// ActivatedFilterStrategy names one of them through the FilterStrategy enum.
        /// </summary>
        DistanceFilterStrategy DistanceFilterStrategy { get; set; }
        DifferenceFilterStrategy DifferenceFilterStrategy { get; set; }
        FilterStrategy ActivatedFilterStrategy { get; set; }

        Boolean SaveRawFiles { get; set; }

    }
}
