using IRwin.Model.FaultCollection;
using IRwin.Models;
using IRwin.Models.IrwinCommunication;
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using IRwin.Model;
using IRwin.Tools;

namespace IRwin.Tools
{
    internal static class FileUtil
    {
        public const string PdfExtension = ".pdf";
        public const string CsvExt = ".csv";
        public const string LogExt = ".log";
        public const string ZipExt = ".zip";
        public const string DatExt = ".dat";
        public const string CsvFilter = "CSV Files (*.csv)|*.csv;*.CSV";
        public const string IRwinFilter = "IRwin Viewer Files (*.csv)|*.csv;*.CSV|Packed IRwin Files (*.zip)|*.zip;*.ZIP|IRwin Files (*.log, *.dat)|*.log;*.log.txt;*.dat;*.LOG;*.LOG.TXT;*.DAT;*.LOG.txt;*.log.TXT;";
        public const string ImageFilter = "All Image Files (*.jpg, *.jpeg, *.png)|*.jpg;*.jpeg;*.png;*.JPG;*.JPEG;*.PNG|PNG Files (*.png)|*.png;*.PNG|JPEG Files (*.jpg, *.jpeg)|*.jpg;*.jpeg*.JPG;*.JPEG";
        
        public const string JpgExt = ".jpg";
        public const string JpegExt = ".jpeg";
        public const string PngExt = ".png";
        
        /// <summary>
        /// Any exception, such as an invalid path, reads as a missing file.
        /// </summary>
        public static bool FileExist(string filename)
        {
            try
            {
                return new FileInfo(filename).Exists;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The comparison is case-sensitive, so "a.CSV" with ".csv" becomes "a.CSV.csv".
        /// </summary>
        public static string AppendExtension(string filename, string ext) 
            => filename + (Path.GetExtension(filename) == ext ? string.Empty : ext);

        /// <summary>
        /// The extension arguments must be lowercase with a leading dot, because only the file's
        /// extension is lowered. A trailing ".txt" is stripped first, so "x.log.txt" matches
        /// ".log".
        /// </summary>
        public static bool IsFileOf(string filename, string extension, params string[] otherExtensions)
        {
            ValidationUtil.RequireNonNull(filename);
            ValidationUtil.RequireNonNull(extension);

            if (!Path.HasExtension(filename))
                return false;

            filename = RemoveExtraTxtEnding(filename);

            var fileExt = ValidationUtil.RequireNonNull(Path.GetExtension(filename)).ToLower();

            if (fileExt.Equals(extension))
                return true;

            return otherExtensions.Any(ext => fileExt.Equals(ext));
        }

        public static bool IsCsvFile(string filename) => IsFileOf(filename, CsvExt);

        public static bool IsIRwinFile(string filename) => IsFileOf(filename, LogExt, DatExt);

        public static bool IsPackedIRwinFile(string filename) => IsFileOf(filename, ZipExt);

        /// <summary>
        /// The files of a picked file's folder, or the entries of a picked zip, as a file list.
        /// </summary>
        public static FilesEventArgs ListLocalFiles(string file)
        {
            if (IsPackedIRwinFile(file))
            {
                using (var zip = ZipFile.OpenRead(file))
                {
                    // Folder entries have an empty name; only files are listed.
                    return FilesEventArgs.FromCompressedFolder(zip.Entries.Where(entry => entry.Name.Length > 0)
                        .Select(entry => new IRwinFileDetails(entry.FullName, entry.LastWriteTime.DateTime, (int)entry.Length)).ToList(), file);
                }
            }
            string folder = Path.GetDirectoryName(file);
            return FilesEventArgs.FromDirectory(new DirectoryInfo(folder).GetFiles()
                .Select(info => new IRwinFileDetails(info.Name, info.LastWriteTime, (int)info.Length)).ToList(), folder);
        }

        /// <summary>
        /// Reads a file of a local list into memory. The parsers seek in it, and the pre-parser
        /// they share keeps it per file, so it is returned open.
        /// </summary>
        public static Stream ReadLocalFile(FileListSource source, string sourcePath, string fileName)
        {
            if (source == FileListSource.LocalCompressedFolder)
            {
                using (var zip = ZipFile.OpenRead(sourcePath))
                using (var entry = zip.GetEntry(fileName).Open())
                {
                    var content = new MemoryStream();
                    entry.CopyTo(content);
                    content.Position = 0;
                    return content;
                }
            }
            return new MemoryStream(File.ReadAllBytes(Path.Combine(sourcePath, fileName)));
        }

        /// Checks if a file can be read.
        /// 
        /// Attempts to open the file. If the file is inaccessable false is returned.
        /// 
        /// Input: @file - The filename including the directory the file is in.
        /// Output: True/false whether or not the file can be read.
        public static bool CanReadFile(string @file)
        {
            // The file must exist. Only IOException maps to false, and other exceptions reach the
            // caller.
            ValidationUtil.RequireFileExist(@file);

            try
            {
                var reader = new StreamReader(@file); // creating a streamreader to test if the file can be opened.
                reader.Close(); // closes stream
                return true; // successfully opened file and closed strem reader
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// Checks if a file is an image file
        ///
        /// Checks if a file can be opened as an image, and if so return true, else false.
        /// 
        /// Input: @filename - The filename including the directory the file is in.
        /// Output: True/false whether or not the file is an image file.
        public static bool IsImageFile(string filename)
        {
            // Any failure to load the image or draw into it reads as not an image.
            if (!FileExist(filename))
                return false;

            Image img = null;
            try
            {
                img = Image.FromFile(filename);
                ValidationUtil.RequireNonNull(img);

                ValidationUtil.RequireNonNull(img.RawFormat);

                var g = Graphics.FromImage(img);
                ValidationUtil.RequireNonNull(g);

                img.Dispose();
                g.Dispose();

                return true;
            }
            catch (Exception)
            {
                img?.Dispose();
                return false;
            }
        }

        /// Updates the name of a file to avoid overwriting existing files.
        /// 
        /// Checks for existing files with the name filename, and increments with '-1' if
        /// there is an existing file with the name. If the '-1' file already exist it increments up 
        /// by another '-1' (from one to two in total) etc until it finds a new, unused filename.
        /// 
        /// Input: @filename - The filename including the path the file is in.
        /// Output: Either the @filename that is provided or a new filename containing '-x'
        public static string IncrementFilenameIfExists(string filename)
        {
            var newFile = ValidationUtil.RequireNonNull(filename);

            if (!string.IsNullOrEmpty(Path.GetExtension(newFile)))
            {
                string orgEnding = Path.GetExtension(filename);
                int i = 1;
                // Each candidate is rebuilt from the original name, so "a.pdf" tries "a-1.pdf",
                // then "a-2.pdf", never "a-1-1.pdf".
                while (FileExist(newFile))
                {
                    // Only the last occurrence of the extension is replaced, so "a.pdf.pdf"
                    // becomes "a.pdf-1.pdf".
                    newFile = filename.Substring(0, filename.LastIndexOf(orgEnding)) + "-" + i + orgEnding;
                    ++i;
                }
            }
            else
            {
                int i = 1;
                while (FileExist(newFile))
                {
                    // With no extension the suffix is appended, giving "a-1", "a-2" and so on.
                    newFile = filename + "-" + i;
                    ++i;
                }
            }
            return newFile;
        }

        /// Saves bytes to a file with name.
        ///
        /// Input: @data - the bytes to save
        ///        @filename - the name the saved file should have
        ///        @path - the path the file should be saved in
        /// Output: Saves the file the user specified with name, in path, and returns the
        ///         saved filename, or an empty string if saving failed.
        public static string SaveFile(byte[] data, string filename, string path = null)
        {
            // Without a path, filename is used as given, relative to the working directory.
            if (path != null)
                filename = Path.Combine(path, filename);
            // An existing file is never overwritten, so the returned name can differ from the one
            // requested.
            filename = IncrementFilenameIfExists(filename);

            try
            {
                File.WriteAllBytes(filename, data);
            }
            catch (Exception e)
            {
                // A write failure is registered as a fault and returned as an empty string, not
                // thrown.
                FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.STORAGE_LOCATION_UNAVAILABLE, "Exception '" + e.Message + "' when saving file '" + filename + "' to path '" + path + "'", filename);
                filename = string.Empty;
            }

            return filename;
        }

        /// Creates the name of a new file based on the DateTime of the original file name
        /// 
        /// Updates the name of the file based on the DateTime of the original filename. 
        /// 
        /// Input: @dateTime - Original DateTime object from the irwin file
        ///        @orgFileName - The original filename provided by irwin, used as the first part of the name.
        ///        @fileEnding - adds the fileEnding to the end of the filename.
        ///                      Suggested to use these for file endings: '_h' for headers, '_t' for thermogram files,
        ///                      '_r' for report, '_s' for streamed thermograms.
        ///                      
        /// Returns: The new filename without directory containing the provided DateTime.
        public static string CreateFileName(DateTime? dateTime, string orgFileName, string fileEnding = "")
            => CreateFileName(orgFileName.Substring(0, orgFileName.LastIndexOf('.')), dateTime, null, fileEnding);

        /// <summary>
        /// orgFileName must contain a dot. Unlike the overload above, this one strips a trailing
        /// ".txt" and puts sn first, with the original stem after the date.
        /// </summary>
        public static string CreateFileName(DateTime? dateTime, string orgFileName, string sn, string fileEnding = "")
        {
            orgFileName = RemoveExtraTxtEnding(orgFileName);
            return CreateFileName(sn, dateTime, orgFileName.Substring(0, orgFileName.LastIndexOf('.')), fileEnding);
        }

        /// <summary>
        /// "data.log.TXT" becomes "data.log", and "notes.txt" becomes "notes".
        /// </summary>
        public static string RemoveExtraTxtEnding(string fileName)
        {
            if (Path.GetExtension(fileName).ToUpper().Equals(".TXT"))
            {
                var temp = Path.ChangeExtension(fileName, null);
                if (Path.GetExtension(temp) != null)
                    fileName = temp;
            }
            return fileName;
        }
        
        /// <summary>
        /// prePart "A", postPart "B" and ending "_r" give "A_" + date + "_B_r". Without a date the
        /// literal text "yyyyMMdd_HHmm" takes the date's place.
        /// </summary>
        public static string CreateFileName(string prePart, DateTime? dateTime, string postPart = null, string fileEnding = "")
            => prePart + "_" + (
                dateTime.HasValue ? 
                    dateTime.Value.ToString("yyyyMMdd_HHmm") : 
                    "yyyyMMdd_HHmm") + (postPart != null ? "_" + postPart : "") + fileEnding;

        /// <summary>
        /// newFileEnding wins if given. Otherwise keepFileEnding takes the text from the last dot,
        /// so "a.b.csv" gives ".csv", and the name must then contain a dot.
        /// </summary>
        public static string CreateFileEnding(string orgFileName, bool keepFileEnding = false, string newFileEnding = null)
            => newFileEnding ?? 
               (keepFileEnding ? 
                   orgFileName.Substring(orgFileName.LastIndexOf('.'), orgFileName.Length - orgFileName.LastIndexOf('.')) : 
                   "") ?? "";

	    /// <summary>
	    /// "a-b c:d/e" becomes "ab_cde". Backslashes and other characters are kept.
	    /// </summary>
	    public static string CleanUpFileName(string filename)
	    {
		    filename = filename.Replace("-", "");
		    filename = filename.Replace("/", "");
		    filename = filename.Replace(":", "");
		    filename = filename.Replace(" ", "_");

		    return filename;
	    }
    }
}
