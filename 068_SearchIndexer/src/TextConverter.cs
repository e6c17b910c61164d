using System;
using System.Diagnostics;

using dtSearch.Engine;

namespace Search.Indexer
{
    /// <summary>
    /// Converts documents to Unicode text.
    /// It wraps the functionalities of dtSearch library.
    /// </summary>
    public class TextConverter : IDisposable
    {
        public const int DEFAULT_INPUTTYPE = 0;
        public const int HTML_INPUTTYPE = 226;
        /// <summary>
        /// Derived from the HTML type: 226 + 39 = 265.
        /// </summary>
        public const int IFILTER_INPUTTYPE = HTML_INPUTTYPE + 39;

        const string _cat = "IndexTextConverter";

        /// <summary>
        /// The byte and file conversions use these flags; the HTML string path uses
        /// AlwaysConvertToUnicodeFlags instead.
        /// </summary>
        private const ConvertFlags ConvertToUnicodeFlags = (ConvertFlags)4;
        private const ConvertFlags AlwaysConvertToUnicodeFlags = (ConvertFlags)5;
        private const OutputFormats UnicodeTextOutputFormat = (OutputFormats)238;

        protected dtSearch.Engine.FileConverter fc;
        /// <summary>
        /// number intenger, in seconds. By default 20.
        /// </summary>
        public int maxTimeout = 20;

        public TextConverter()
        {
            // The converter is created once here and reused by every call; each Convert method
            // overwrites the input, flags and output settings before Execute, so results never
            // carry over except through GetOutput.
            fc = new dtSearch.Engine.FileConverter();
            // Caps the string result at 5242880 characters (5 x 1024 x 1024); larger text is cut
            // off by the engine and not reported as an error.
            fc.OutputStringMaxSize = 5242880;
        }

        public void Dispose()
        {
            fc.Dispose();
        }

        /// <summary>
        /// converts all supported file types to Unicode text
        /// </summary>
        /// <param name="input">input data in bytes</param>
        public bool ConvertBytesToUnicodeText(byte[] input)
        {
            return ConvertBytesToUnicodeText(input, DEFAULT_INPUTTYPE);
        }

        /// <summary>
        /// converts all supported file types to Unicode text
        /// </summary>
        /// <param name="input">input data in bytes</param>
        /// <param name="inputtype">dtSearch input type flag to indicate custome conversions</param>
        /// <returns>A boolean indicating whether the conversion is successful.</returns>
        public bool ConvertBytesToUnicodeText(byte[] input, int inputtype)
        {
            try
            {
                switch (inputtype)
                {
                    case DEFAULT_INPUTTYPE:
                        Trace.WriteLine($"Convert bytes to Unicode text using default type, length: {input.Length}", _cat);
                        break;
                    case HTML_INPUTTYPE:
                        Trace.WriteLine($"Convert bytes to Unicode text using type HTML, length: {input.Length}", _cat);
                        break;
                    case IFILTER_INPUTTYPE:
                        Trace.WriteLine($"Convert bytes to Unicode text using IFilter, length: {input.Length}", _cat);
                        break;
                    default:
                        Trace.WriteLine($"Convert bytes to Unicode text using type: {inputtype}, length: {input.Length}", _cat);
                        break;
                }

                // InputTypeId is set on every byte call, so a previous call's type never leaks
                // into this one.
                fc.InputTypeId = inputtype;
                // Read on each call, so a change to maxTimeout applies from the next conversion
                // on.
                fc.TimeoutSeconds = maxTimeout;
                fc.InputBytes = input;
                fc.Flags = ConvertToUnicodeFlags;
                fc.OutputFormat = UnicodeTextOutputFormat;
                fc.OutputToString = true;
                fc.Execute();

                // Engine errors are reported through Errors rather than thrown; only the first
                // message is logged.
                if (fc.Errors.Count > 0)
                {
                    Trace.WriteLine("Warning: failed to convert. Error: " + fc.Errors.Message(0), _cat);
                    return false;
                }
                // A non-zero detected type here can differ from the requested input type when the
                // engine recognises the content itself.
                Trace.WriteLine($"Done, resulting size: {fc.OutputString.Length}, detected type: {fc.DetectedTypeId}", _cat);

                return true;
            }
            catch (Exception e)
            {
                //just like dtSearch does, make it quit silently
                Trace.WriteLine($"Warning: failed to convert. Error: {e}", _cat);
                // Any thrown exception, including one from a null input when the length is logged,
                // ends as false, so callers cannot tell engine errors from argument errors.
                return false;
            }
        }

        /// <summary>
        /// converts HTML (both text and images in HTML) to Unicode text
        /// </summary>
        /// <param name="input">input data in bytes</param>
        public bool ConvertHTMLBytesToUnicodeText(byte[] input)
        {
            return ConvertBytesToUnicodeText(input, HTML_INPUTTYPE);
        }

        /// <summary>
        /// converts application file data to Unicode text using Ifilter
        /// </summary>
        /// <param name="input">input data in bytes</param>
        public bool ConvertBytesToUnicodeTextUsingIFilter(byte[] input)
        {
            return ConvertBytesToUnicodeText(input, IFILTER_INPUTTYPE);
        }

        /// <summary>
        /// converts HTML (both text and images in HTML) to Unicode text
        /// </summary>
        /// <param name="input">input HTML text</param>
        public bool ConvertHtmlStringToUnicodeText(string input)
        {
            Trace.WriteLine($"Convert string to Unicode text using type HTML, length: {input.Length}", _cat);
            try
            {
                // InputTypeId is set here, so the type set by the last byte or file call
                // does not carry over.
                fc.InputTypeId = HTML_INPUTTYPE;
                fc.TimeoutSeconds = maxTimeout;
                fc.InputText = input;
                // Unlike the byte path, this forces Unicode output for text already passed as a
                // string.
                fc.Flags = AlwaysConvertToUnicodeFlags;
                fc.OutputFormat = UnicodeTextOutputFormat;
                fc.OutputToString = true;
                fc.Execute();
                if (fc.Errors.Count > 0)
                {
                    Trace.WriteLine("Warning: failed to convert. Error: " + fc.Errors.Message(0), _cat);
                    return false;
                }
                Trace.WriteLine($"Done, resulting size: {fc.OutputString.Length}, detected type {fc.DetectedTypeId} ", _cat);

                return true;
            }
            catch (Exception e)
            {
                //just like dtSearch does, make it quit silently
                Trace.WriteLine($"Warning: failed to convert. Error: {e}", _cat);
                return false;
            }
        }


        /// <summary>
        /// converts all supported file types to Unicode text
        /// </summary>
        public bool ConvertFileToUnicodeText(string filename, int inputtype)
        {
            try
            {
                switch (inputtype)
                {
                    case DEFAULT_INPUTTYPE:
                        Trace.WriteLine("Convert bytes to Unicode text using default type, file: " + filename, _cat);
                        break;
                    case HTML_INPUTTYPE:
                        Trace.WriteLine("Convert bytes to Unicode text using type HTML, file: " + filename, _cat);
                        break;
                    case IFILTER_INPUTTYPE:
                        Trace.WriteLine("Convert bytes to Unicode text using IFilter, file: " + filename, _cat);
                        break;
                    default:
                        Trace.WriteLine("Convert bytes to Unicode text using type: " + inputtype + ", file: " + filename, _cat);
                        break;
                }

                fc.TimeoutSeconds = maxTimeout;
                // Setting InputFile does not clear InputBytes or InputText set by an earlier call;
                // which input the engine uses then depends on dtSearch.
                fc.InputTypeId = inputtype;
                fc.InputFile = filename;
                fc.Flags = ConvertToUnicodeFlags;
                fc.OutputFormat = UnicodeTextOutputFormat;
                fc.OutputToString = true;
                // The result is kept in memory; read it with GetOutput before the next conversion
                // replaces it.
                fc.Execute();
                if (fc.Errors.Count > 0)
                {
                    Trace.WriteLine("Warning: failed to convert. Error: " + fc.Errors.Message(0), _cat);
                    return false;
                }

                Trace.WriteLine("Done, resulting size: " + fc.OutputString.Length + ", detected type: " + fc.DetectedTypeId, _cat);

                return true;
            }
            catch (Exception e)
            {
                //just like dtSearch does, make it quit silently
                Trace.WriteLine("Warning: failed to convert. Error: " + e, _cat);
                return false;
            }
        }

        /// <summary>
        /// converts all supported file types to Unicode text
        /// </summary>
        /// <returns>a boolean indicating whether the conversion is successful.</returns>
        public bool ConvertFileToUnicodeText(string filename)
        {
            return ConvertFileToUnicodeText(filename, DEFAULT_INPUTTYPE);
        }

        /// <summary>
        /// converts application file data to Unicode text using Ifilter
        /// </summary>
        public bool ConvertFileToUnicodeUsingIFilter(string filename)
        {
            return ConvertFileToUnicodeText(filename, IFILTER_INPUTTYPE);
        }

        /// <summary>
        /// converts all supported file types to Unicode text file
        /// </summary>
        public bool ConvertFileToUnicodeFile(string filename, string outputfilename)
        {
            try
            {
                Trace.WriteLine("Convert file to Unicode file using default type, infile: " + filename + ", outfile:" + outputfilename, _cat);

                fc.TimeoutSeconds = maxTimeout;
                // InputTypeId is set to the default type, so the type from the last call does
                // not apply.
                fc.InputTypeId = DEFAULT_INPUTTYPE;
                fc.InputFile = filename;
                fc.Flags = ConvertToUnicodeFlags;
                fc.OutputFormat = UnicodeTextOutputFormat;
                // Output goes to outputfilename, so OutputString is not refreshed and GetOutput
                // still returns the previous string result.
                fc.OutputToString = false;
                fc.OutputFile = outputfilename;
                fc.Execute();
                if (fc.Errors.Count > 0)
                {
                    Trace.WriteLine("Warning: failed to convert. Error: " + fc.Errors.Message(0), _cat);
                    return false;
                }

                Trace.WriteLine("Done, detected type: " + fc.DetectedTypeId, _cat);

                return true;
            }
            catch (Exception e)
            {
                //just like dtSearch does, make it quit silently
                Trace.WriteLine("Warning: failed to convert. Error: " + e, _cat);
                return false;
            }
        }

        /// <summary>
        /// Returns the text of the most recent string-output conversion, even if that conversion
        /// failed.
        /// </summary>
        public string GetOutput()
        {
            return fc.OutputString;
        }
    }
}
