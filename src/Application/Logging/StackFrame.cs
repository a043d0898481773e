/*
 * Parses one Unity stack trace line into a script path and line number, draws it as a left-aligned
 * GUI button, and opens the script in an external editor. The editor program and its argument
 * template are read from Config per instance. Callers can test a line with IsParsable first,
 * because the constructor applies the same two checks and throws ParseException when either fails.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Assets.Scripts.Application.Logging
{
    class ParseException : Exception
    {
        public ParseException(string msg) : base(msg) {}
    }

    class StackFrame
    {
        /// <summary>
        /// For a line ending "(at Assets/Scripts/Foo.cs:42)", this takes "Assets/Scripts/Foo.cs"
        /// and the next pattern takes "42".
        /// </summary>
        private const string FILE_REGEX = @"(?<=\(at )[\w+|\\|/|.]+(?=:\d+)";
        private const string FILE_LINE_REGEX = @"(?<=:)\d+(?=\))";
        private const string INTEGER_REGEX = @"\d+";
        private const string FILE_FLAG = "[FILE]";
        private const string LINE_FLAG = "[LINE]";

        /// <summary>
        /// Read in each new StackFrame, so changes to Config apply to frames created afterwards.
        /// </summary>
        private readonly string SCRIPT_EDITOR = Config.GetString("application/script_editor");
        private readonly string OPEN_FILE_AT_LINE_COMMAND = Config.GetString("application/open_file_at_line_command");

        private string file;
        private int fileLine;

        public StackFrame(string line)
        {
            file = RegexGet(line, FILE_REGEX);

            if ( string.IsNullOrEmpty(file) )
            {
                throw new ParseException("Unable to parse file from stacktrace: " + line);
            }

            string lineNum = RegexGet(line, FILE_LINE_REGEX);

            // Null when the line-number match failed, since RegexGet passes a null input through
            // as null.
            if ( RegexGet(lineNum, INTEGER_REGEX) == null )
            {
                throw new ParseException("Unable to parse line number from stacktrace: " + line);
            }

            fileLine = int.Parse(lineNum, CultureInfo.InvariantCulture);
        }

        public bool Draw()
        {
	        var style = new GUIStyle(GUI.skin.GetStyle("Button")) { alignment = TextAnchor.MiddleLeft };
	        // True only in the frame the button is clicked.
	        return GUILayout.Button(MakeHumanReadable(), style);
        }

        public void OpenFile()
        {
            // The template's [FILE] and [LINE] placeholders are replaced by the resolved path and
            // the line number.
            string args = OPEN_FILE_AT_LINE_COMMAND;
            args = args.Replace(FILE_FLAG, MakeScriptPath());
            args = args.Replace(LINE_FLAG, fileLine.ToString(CultureInfo.InvariantCulture));

            try
            {

                Process p = new Process();
                p.StartInfo.FileName = SCRIPT_EDITOR;
                p.StartInfo.Arguments = args;
                p.Start();

            }
            catch (Exception)
            {
                // Any failure to start the editor process is reduced to this warning and nothing
                // is rethrown.
                UnityEngine.Debug.LogWarning("Unable to open script editor: " + SCRIPT_EDITOR + "\n Please define a script editor in the Config XML file");
            }
        }

        /// <summary>
        /// Joins the parent of dataPath and the path taken from the frame with the platform's path
        /// functions, e.g. "/Game/Assets" and "Assets/Scripts/Foo.cs" give "/Game/Assets/Scripts/Foo.cs";
        /// a frame that names a full path keeps it.
        /// </summary>
        private string MakeScriptPath()
        {
            return Path.Combine(Path.GetDirectoryName(UnityEngine.Application.dataPath), file);
        }

        /// <summary>
        /// Returns the first match, or null for null input or no match.
        /// </summary>
        private static string RegexGet(string s, string regex)
        {
            if ( s == null )
            {
                return null;
            }
            Match match = Regex.Match(s, regex);
            if ( match.Success )
            {
                return match.Value;
            }
            return null;
        }

        public static bool IsParsable(string line)
        {
            if ( string.IsNullOrEmpty(RegexGet(line, FILE_REGEX)) )
            {
                return false;
            }
    
            // Chained so a missing line-number match gives null rather than an exception.
            if ( RegexGet(RegexGet(line, FILE_LINE_REGEX), INTEGER_REGEX) == null )
            {
                return false;
            }

            return true;
        }

        private string MakeHumanReadable()
        {
            return "at " + file + " -- Line " + fileLine;
        }
    }
}
