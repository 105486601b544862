/*
 * Debug console helpers whose DEBUG-marked methods are removed, along with their argument
 * evaluation, from builds without DEBUG; Here receives its caller's member, file and line through
 * caller-info attributes.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace IRwin.Tools
{
	static class Print {

		[Conditional("DEBUG")]
		private static void PrintToConsole(object message) => System.Console.WriteLine(message);
		
		[Conditional("DEBUG")]
		public static void ToConsole(object message) {
		}

		[Conditional("DEBUG")]
		public static void ToConsole(string format, params object[] objects) {
		}

		public static void Here(object message,
							[CallerMemberName] string methodName = "N/A",
							[CallerFilePath] string fileName = "N/A",
							[CallerLineNumber] int lineNumber = -1) {
		}
	}
}
