using System;
using System.IO;
using System.Threading;

namespace Norrovia
{
	/// <summary>
	/// Class that defines a log file and writes functions
	/// </summary>
	public class EventLog
	{
		private string msFile = null;
		/// <summary>
		/// A bit mask of the EntryType flags that may be written.
		/// </summary>
		private EntryType miEntryTypeAllowed; 
		/// <summary>
		/// Contains a reference to the StreamWriter object
		/// </summary>
		private StreamWriter moStreamWriter = null;

		/// <summary>
		/// Used to define the type of intry
		/// </summary>
		public enum EntryType { Error = 0x001, Warning = 0x002, Information = 0x004, Success = 0x008 };

		/// <summary>
		/// Constructor to create a log file
		/// </summary>
		/// <param name="psFile">File name</param>
		public EventLog(string psFile,bool pbAppend) 
        {
            // This constructor allows every entry type.
            miEntryTypeAllowed = EntryType.Error | EntryType.Information | EntryType.Success | EntryType.Warning;
			// A relative name goes under the temp folder, so "app.log" becomes %TEMP%\app.log.
			if (Path.IsPathRooted(psFile)){
				msFile = psFile;
			} else {
				msFile = Path.Combine(Path.GetTempPath(), psFile);
			}
			// Throws if the file cannot be opened. AutoFlush pushes each line to disk as it is
			// written.
			moStreamWriter = new StreamWriter(msFile,pbAppend);
			moStreamWriter.AutoFlush = true;
		}

		/// <summary>
		/// Constructor to create a log file
		/// </summary>
		/// <param name="psFile">File name</param>
		/// <param name="piEntryTypeAllowed">EntryType enum to define which type of messages are allowed to be stored</param>
		public EventLog(string psFile, bool pbAppend, EventLog.EntryType piEntryTypeAllowed)
		{
			miEntryTypeAllowed = piEntryTypeAllowed;
			if(System.IO.Path.IsPathRooted(psFile))
				msFile = psFile;
			else
				msFile = Path.Combine(Path.GetTempPath(),psFile);
			moStreamWriter = new StreamWriter(msFile,pbAppend);

			moStreamWriter.AutoFlush = true;
		}


		/// <summary>
		/// Function that writes log entries
		/// </summary>
		/// <param name="psMessage">Message</param>
		/// <param name="psSource">Source</param>
		/// <param name="peType">EntryType enum</param>
		public void WriteEntry(string psMessage, string psSource, EventLog.EntryType peType)
		{	
			// Locks on the instance itself, so entries from several threads never interleave
			// within a line. Exceptions from formatting or writing are swallowed, so Exit is
			// always reached.
			Monitor.Enter(this);
				try
				{
					// A type outside the mask is dropped silently.
					if((peType & miEntryTypeAllowed) > 0 )
					{
						string lsMessage = null;
						switch(peType) 
						{
							case EntryType.Error:
								lsMessage += "[ ERROR ]";
								break;
							case EntryType.Information:
								lsMessage += "[ INFO  ]";
								break;
							case EntryType.Warning:
								lsMessage += "[WARNING]";
								break;
							case EntryType.Success:
								lsMessage += "[SUCCESS]";
								break;
							default:
								lsMessage += "[UNDEFINED]";
								break;
						}
						// Builds a line such as [ ERROR ][date time][source][message], with date
						// and time in the current culture's formats.
						lsMessage += "[" + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + "]";
						// A null source omits its bracket entirely.
						if(psSource != null)
							lsMessage += "[" + psSource + "]";
						lsMessage += "[" + psMessage + "]";
						moStreamWriter.WriteLine(lsMessage);
						moStreamWriter.Flush();
					}
				}
				catch (Exception){
				}
			// Wakes one thread waiting on this instance, if any.
			Monitor.Pulse(this);
			Monitor.Exit(this);
		}


		/// <summary>
		/// Overload of the WriteEntry function that does not include a source
		/// </summary>
		/// <param name="psMessage">Message</param>
		/// <param name="peType">EntryType enum</param>
		public void WriteEntry(string psMessage, EntryType peType)
		{
			Monitor.Enter(this);
				// In this overload the mask check runs before the try block.
				if((peType & miEntryTypeAllowed) > 0 )
				{
					try
					{
						string lsMessage = null;
						switch(peType) 
						{
							case EntryType.Error:
								lsMessage += "[ ERROR ]";
								break;
							case EntryType.Information:
								lsMessage += "[ INFO  ]";
								break;
							case EntryType.Warning:
								lsMessage += "[WARNING]";
								break;
							case EntryType.Success:
								lsMessage += "[SUCCESS]";
								break;
							default:
								lsMessage += "[UNDEFINED]";
								break;
						}
                        
						lsMessage += "[" + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + "]";
						lsMessage += "[" + psMessage + "]";
						moStreamWriter.WriteLine(lsMessage);
						moStreamWriter.Flush();
					}
					catch (Exception){
					}
				}

			Monitor.Pulse(this);
			Monitor.Exit(this);
		}


		/// <summary>
		/// File to write to
		/// </summary>
		public string File
		{
			get
			{
				return msFile;
			}
		}

	}
}
