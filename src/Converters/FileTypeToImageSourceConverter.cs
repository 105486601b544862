using IRwin.Model;
using System;
using System.Windows;
using System.Windows.Data;

namespace IRwin.Converters
{
	/// <summary>
	/// Maps a FileType to the pack URI string of its icon, and maps a relative icon path back to a
	/// FileType. Values of the wrong type, and strings not in the table, give
	/// DependencyProperty.UnsetValue, which makes the binding use its fallback.
	/// </summary>
	public class FileTypeToImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is FileType)
			{
				switch ((FileType)value)
				{
					// The result is a string; WPF turns it into an image when it is bound to an
					// ImageSource property.
					case FileType.Default:
						return "pack://application:,,,/Images/file_default.png";
					case FileType.Binary:
						return "pack://application:,,,/Images/file_binary.png";
					case FileType.Text:
						return "pack://application:,,,/Images/file_text.png";
					case FileType.Log:
						return "pack://application:,,,/Images/file_log.png";
					// Dat shares the file_pdf.png icon, and ConvertBack maps that same name back
					// to Dat.
					case FileType.Dat:
						return "pack://application:,,,/Images/file_pdf.png";
					case FileType.Image:
						return "pack://application:,,,/Images/file_image.png";
					// FileType values not listed here get the default icon.
					default:
						return "pack://application:,,,/Images/file_default.png";
				}
			}
			else
			{
				return DependencyProperty.UnsetValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is string)
			{
				// Matches only these exact backslash-relative strings; a pack URI as returned by
				// Convert does not match and gives UnsetValue.
				switch ((string)value)
				{
					case "Images\\file_default.png":
						return FileType.Default;
					case "Images\\file_binary.png":
						return FileType.Binary;
					case "Images\\file_text.png":
						return FileType.Text;
					case "Images\\file_log.png":
						return FileType.Log;
					case "Images\\file_pdf.png":
						return FileType.Dat;
					case "Images\\file_image.png":
						return FileType.Image;
					default:
						return DependencyProperty.UnsetValue;
				}
			}
			else
			{
				return DependencyProperty.UnsetValue;
			}
		}
	}
}
