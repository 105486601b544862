/*
 * Reads the body of a binary instrument log into an IRwinLogFile of timestamped rows. Parse moves
 * past the header to the body start the pre-parser reports. It then picks a record layout from the
 * header's main version: a 53-byte LongRow for two listed versions and a 42-byte ShortRow
 * otherwise. Each fixed-size record is marshalled into its packed struct and turned into a row
 * with a date, GPS fix, mode, CH4 unit and gas readings. Any row that fails to convert throws, so
 * no partial file is returned.
 */
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Models.IrwinCommunication;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IRwin.Tools.FileParser {

	/// <summary>
	/// Parses binary log bodies; the FileDetails and FileHeader used here are the ones handed to
	/// the base constructor.
	/// </summary>
	public class BinLogFileParser : ALogFileParser<BaseFileHeader> {

		public BinLogFileParser(FileDetails fileDetails, BaseFileHeader baseHeader) : base(fileDetails, baseHeader) { }

		public override IRwinLogFile Parse(Stream fileStream) {
			int rowLength;
			Func<byte[], IRwinLogRow> convertFunc;
			// Starting at the pre-parser's body offset keeps any header bytes from being read as
			// rows.
			fileStream.Position = PreParser.GetParser(FileDetails, fileStream).StartOfBody;
			long bodyStartPos = fileStream.Position;
			// Only these two main versions use the 53-byte layout with text readings; every other
			// version, including any not listed, falls to the 42-byte float layout.
			if (new List<IRwinVersion> { IRwinVersion.V_1_02_40, IRwinVersion.V_1_03_87 }.Contains(FileHeader.Versions.MainVersion)) {
				rowLength = 53;
				convertFunc = (buffer) => StructToRow(BytesToStructure<LongRow>(buffer));
			} else {
				rowLength = 42;
				convertFunc = (buffer) => StructToRow(BytesToStructure<ShortRow>(buffer));
			}
			
			// Example: a 106-byte body with 53-byte rows holds 2 rows, but a 100-byte body leaves
			// 47 bytes over and throws before any row is read.
			if ((fileStream.Length - bodyStartPos) % rowLength != 0) {
				throw new FormatException($"Could not find a whole number of rows with rowLength: '{rowLength}' total length was: '{fileStream.Length - bodyStartPos}', in file: {FileDetails.FileName}");
			}
			byte[] rowBuffer = new byte[rowLength];
			var logRows = new List<IRwinLogRow>();
			// Collects every column key found in any row: long rows add C2H6 and short rows never
			// do, and an empty body leaves the set empty.
			var availableData = new HashSet<IRwinLogFile.DATA_COLUMNS>();
			// The one buffer is reused for each row, and the loop ends at the first read that
			// returns less than a full row.
			while (fileStream.Read(rowBuffer, 0, rowBuffer.Length) == rowBuffer.Length) {
				var row = convertFunc(rowBuffer);
				logRows.Add(row);
				availableData.UnionWith(row.DataCells.Keys);
			}
			return new IRwinLogFile(FileDetails, FileHeader, logRows, availableData);
		}

		/// <summary>
		/// Each text reading goes through ParseFloatString, so one bad value fails the whole parse,
		/// and the DateTime constructor throws if a stored date part is out of range.
		/// </summary>
		private static IRwinLogRow StructToRow(LongRow rowStruct) {
			var cells = new Dictionary<IRwinLogFile.DATA_COLUMNS, double?>() {
				{ IRwinLogFile.DATA_COLUMNS.CH4 , ParseFloatString(rowStruct.CH4) },
				{ IRwinLogFile.DATA_COLUMNS.CO2, ParseFloatString(rowStruct.CO2) },
				{ IRwinLogFile.DATA_COLUMNS.O2, ParseFloatString(rowStruct.O2) },
				{ IRwinLogFile.DATA_COLUMNS.H2S, ParseFloatString(rowStruct.H2S) },
				{ IRwinLogFile.DATA_COLUMNS.CO, ParseFloatString(rowStruct.CO) },
				{ IRwinLogFile.DATA_COLUMNS.C2H6, ParseFloatString(rowStruct.C2H6) }
			};
			return new IRwinLogRow(
				new DateTime(
					rowStruct.year,
					rowStruct.month,
					rowStruct.day,
					rowStruct.hour,
					rowStruct.minute,
					rowStruct.second
				),
				new GpsFix(latitude: rowStruct.gpsLatitude, longitude: rowStruct.gpsLongitude, altitude: rowStruct.gpsAltitude),
				(IRwin_MODES)rowStruct.IRwinMode,
				ParseCh4Unit(rowStruct.unitCH4 == 0 ? "%" : "ppm", (IRwin_MODES)rowStruct.IRwinMode),
				cells
			);
		}

		private static IRwinLogRow StructToRow(ShortRow rowStruct) {
			// A 42-byte record's mode is 110 below its place in the mode table (as IRwinModel's CSV writer reads it).
			var mode = (IRwin_MODES)rowStruct.IRwinMode + 110;
			var unit = IRwinModel.UNITS.PPM;
			// A true return marks a percent text, %LEL or vol% as the mode decides; otherwise the
			// unit stays ppm, and the converted text becomes the CH4 value.
			if (IRwinModel.ConvertCH4toString(rowStruct.CH4, mode, 0, out string ch4Text)) {
				unit = ParseCh4Unit("%", mode);
			}
			// If the CH4 text does not parse, no row is built and the FormatException below
			// reports both the raw value and the text.
			if (double.TryParse(ch4Text, out var ch4)) {
				// Short rows carry no C2H6, and their other gases are copied from the floats
				// unchanged.
				var cells = new Dictionary<IRwinLogFile.DATA_COLUMNS, double?>() {
					{ IRwinLogFile.DATA_COLUMNS.CH4 , ch4 },
					{ IRwinLogFile.DATA_COLUMNS.CO2, rowStruct.CO2 },
					{ IRwinLogFile.DATA_COLUMNS.O2, rowStruct.O2 },
					{ IRwinLogFile.DATA_COLUMNS.H2S, rowStruct.H2S },
					{ IRwinLogFile.DATA_COLUMNS.CO, rowStruct.CO }
				};
				return new IRwinLogRow(
					new DateTime(
						rowStruct.year,
						rowStruct.month,
						rowStruct.day,
						rowStruct.hour,
						rowStruct.minute,
						rowStruct.second
					),
					new GpsFix(latitude: rowStruct.gpsLatitude, longitude: rowStruct.gpsLongitude, altitude: rowStruct.gpsAltitude),
					mode,
					unit,
					cells
				);
			}
			throw new FormatException($"Failed to convert and parse raw value: '{rowStruct.CH4}' via '{ch4Text}' to correct double.");

		}

		/// <summary>
		/// Copies the first Marshal.SizeOf(T) bytes into unmanaged memory and marshals them into T.
		/// Extra bytes are ignored and a shorter array throws. The memory is freed in finally even
		/// if marshalling fails.
		/// </summary>
		private static T BytesToStructure<T>(byte[] bytes) {
			int rawsize = Marshal.SizeOf(typeof(T));
			if (bytes.Length < rawsize) {
				throw new Exception("Invalid parameter");
			}
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			try {
				Marshal.Copy(bytes, 0, buffer, rawsize);
				return (T)Marshal.PtrToStructure(buffer, typeof(T));
			} finally {
				Marshal.FreeHGlobal(buffer);
			}
		}

		/// <summary>
		/// Example: "2.5\0\0" trims to "2.5" and returns 2.5, while a field of only padding trims
		/// to empty and throws.
		/// </summary>
		private static double ParseFloatString(string raw) {
			// Text fields are padded with NUL or spaces, and the instrument writes a decimal point
			// whatever the culture.
			if (double.TryParse(raw.Trim('\0', ' '), NumberStyles.Float, CultureInfo.InvariantCulture, out var res)) {
				return res;
			}
			throw new FormatException("No valid floating point value in string: '" + raw + "'");
		}

		/// <summary>
		/// Represents the structure of a log row in Newer IRwin SW
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct LongRow {
			/// <summary>
			/// With Pack = 1 no padding is added, so the fields sum to Parse's 53 bytes: 8 for time
			/// and status, 12 for GPS, 2 for mode, 1 for unit and six 5-byte texts.
			/// </summary>
			public readonly short year;
			public readonly byte month;
			public readonly byte day;
			public readonly byte hour;
			public readonly byte minute;
			public readonly byte second;

			//might be a general status byte for SD, Rec, Fire or error
			public readonly byte unknown;

			public readonly float gpsLatitude;
			public readonly float gpsLongitude;
			public readonly float gpsAltitude;

			/// <summary>
			/// Long rows cast this straight to IRwin_MODES with no offset.
			/// </summary>
			public readonly short IRwinMode;
			//0 = %, 1 = ppm
			public readonly byte unitCH4;

			/// <summary>
			/// Each text field takes exactly 5 bytes inline in the record.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
			public readonly string CH4;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
			public readonly string CO2;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
			public readonly string O2;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
			public readonly string H2S;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
			public readonly string CO;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
			public readonly string C2H6;
		}

		/// <summary>
		/// Packed the same way, these fields sum to the 42 bytes Parse expects: 8 for time and
		/// status, 12 for GPS, 2 for mode and five 4-byte floats.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct ShortRow {
			public readonly short year;
			public readonly byte month;
			public readonly byte day;
			public readonly byte hour;
			public readonly byte minute;
			public readonly byte second;

			//might be a general status byte for SD, Rec, Fire or error
			public readonly byte unknown;

			public readonly float gpsLatitude;
			public readonly float gpsLongitude;
			public readonly float gpsAltitude;

			//IRwin_MODES
			public readonly short IRwinMode;

			/// <summary>
			/// Only CH4 goes through the mode-dependent conversion to text; the other floats become
			/// cell values directly.
			/// </summary>
			public readonly float CH4;
			public readonly float CO2;
			public readonly float O2;
			public readonly float H2S;
			public readonly float CO;
		}

	}
}
