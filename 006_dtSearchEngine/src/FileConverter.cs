using System;
using System.IO;
using System.Text;
using System.Threading;

namespace dtSearch.Engine
{
	/// <summary>
	/// Converts one document to plain text: from InputBytes, InputText or InputFile (the one set
	/// last), to OutputString (OutputToString) or OutputFile, as UTF-8. HTML and XML lose their
	/// markup, RTF its control words, text of any usual encoding passes through. InputTypeId
	/// it_HTML (226) or the Flags force HTML; 0 and other types are detected. PDF, Office and
	/// other binary formats are not supported: Execute returns false with an error, which
	/// callers take as "not converted".
	/// </summary>
	public class FileConverter : NetJobBase
	{
		private enum Input { None, Bytes, Text, File }

		private Input input = Input.None;
		private byte[] inputBytes;
		private string inputText;
		private string inputFile;
		private int inputTypeId;
		private bool outputToString;
		private string outputString;
		private int outputStringMaxSize;
		private string outputFile;
		private OutputFormats outputFormat = OutputFormats.itUTF8;
		private TypeId detectedTypeId = TypeId.it_None;
		private ConvertFlags flags;
		private int timeoutSeconds;

		public FileConverter()
		{
		}

		public byte[] InputBytes
		{
			get { return inputBytes; }
			set { inputBytes = value; input = Input.Bytes; }
		}

		public string InputText
		{
			get { return inputText; }
			set { inputText = value; input = Input.Text; }
		}

		public string InputFile
		{
			get { return inputFile; }
			set { inputFile = value; input = Input.File; }
		}

		/// <summary>
		/// The type of the input (a TypeId value); 0 lets the converter detect it.
		/// </summary>
		public int InputTypeId
		{
			get { return inputTypeId; }
			set { inputTypeId = value; }
		}

		public bool OutputToString
		{
			get { return outputToString; }
			set { outputToString = value; }
		}

		/// <summary>
		/// The text of the last conversion to a string; empty after a failed one.
		/// </summary>
		public string OutputString
		{
			get { return outputString; }
		}

		/// <summary>
		/// Longest OutputString in characters; longer text is cut. 0 for no limit.
		/// </summary>
		public int OutputStringMaxSize
		{
			get { return outputStringMaxSize; }
			set { outputStringMaxSize = value; }
		}

		public string OutputFile
		{
			get { return outputFile; }
			set { outputFile = value; }
		}

		public OutputFormats OutputFormat
		{
			get { return outputFormat; }
			set { outputFormat = value; }
		}

		/// <summary>
		/// What the last input was taken for.
		/// </summary>
		public TypeId DetectedTypeId
		{
			get { return detectedTypeId; }
		}

		public ConvertFlags Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		/// <summary>
		/// A conversion taking longer fails with a timeout error; 0 for no limit.
		/// </summary>
		public int TimeoutSeconds
		{
			get { return timeoutSeconds; }
			set { timeoutSeconds = value; }
		}

		public override bool Execute()
		{
			ErrorList.Clear();
			outputString = String.Empty;
			detectedTypeId = TypeId.it_None;
			TextExtractor.HtmlMode mode = TextExtractor.ModeOf(flags, inputTypeId);
			string text = null;
			TypeId detected = TypeId.it_None;
			Exception failure = null;
			ThreadStart work = delegate
			{
				try
				{
					switch (input)
					{
						case Input.Bytes:
							text = TextExtractor.FromBytes(inputBytes, mode, out detected);
							break;
						case Input.Text:
							detected = TypeId.it_Unicode;
							text = TextExtractor.FromText(inputText, mode, ref detected);
							break;
						case Input.File:
							text = TextExtractor.FromFile(inputFile, mode, out detected);
							break;
						default:
							throw new ArgumentException("No input to convert");
					}
				}
				catch (Exception e)
				{
					failure = e;
				}
			};
			if (timeoutSeconds > 0)
			{
				Thread thread = new Thread(work);
				thread.IsBackground = true;
				thread.Start();
				if (!thread.Join(TimeSpan.FromSeconds(timeoutSeconds)))
				{
					ErrorList.Add(EngineErrors.Timeout, "Conversion timed out after " + timeoutSeconds + " seconds");
					return false;
				}
			}
			else
			{
				work();
			}
			detectedTypeId = detected;
			if (failure != null)
			{
				int code = failure is NotSupportedException ? EngineErrors.TypeNotSupported : EngineErrors.ConversionFailed;
				ErrorList.Add(code, failure.Message);
				EngineLog.Write("Conversion failed: " + failure.Message);
				return false;
			}
			try
			{
				if (outputToString)
				{
					outputString = (outputStringMaxSize > 0 && text.Length > outputStringMaxSize) ? text.Substring(0, outputStringMaxSize) : text;
				}
				else if (!String.IsNullOrEmpty(outputFile))
				{
					File.WriteAllText(outputFile, text, new UTF8Encoding(false));
				}
				else
				{
					ErrorList.Add(EngineErrors.BadArgument, "No output for the conversion");
					return false;
				}
			}
			catch (Exception e)
			{
				ErrorList.Add(EngineErrors.ConversionFailed, e.Message);
				return false;
			}
			return true;
		}
	}
}
