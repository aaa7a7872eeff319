using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LiEvent;
using Branelor.Tools;

#pragma warning disable CA1416 // Validate platform compatibility // Must compile for all platforms



// ReSharper disable once CheckNamespace


namespace LanreRex
// ReSharper restore once CheckNamespace
{
    /// <summary>
    /// Wraps one loaded LiEvent event file and offers static helpers that find event and video
    /// files belonging to a recording by matching the Guid in their session identifier.
    /// </summary>
    public class AbetFileHandling
    {
        private static readonly string AbetFileExtension = "xml";

		#region CLASS PROPERTIES & VARIABLES

		/// <summary>
		/// Loaded once in the constructor; every instance method reads marker names and markers
		/// from this object.
		/// </summary>
		LiEvent.Events abetEvents;

		#endregion

        #region FILE HANDLING
        /// <summary>
		/// Initializes a new instance of the <see cref="LanreRex.AbetFileHandling"/> class.
		/// </summary>
		/// <param name="abetEventFile">Abet event file.</param>
		public AbetFileHandling (string abetEventFile)
		{
			abetEvents = LiEvent.Events.FromFile (abetEventFile);
		}

		/// <summary>
		/// Sets the correction duration. This method accounts for the delay in the transduction electronics
		/// </summary>
		/// <param name="duration">Milliseconds to shift the AbetEvents.</param>
		public void SetCorrectionDuration (long duration)
		{
			// Only markers read with correction, the scaled start times and durations, are
			// affected by this value.
			abetEvents.CorrectionDuration = duration;
		}

        /// <summary>
        /// Determines whether abetFile is consistent with fileGuid and ignoreVideo returns the SessionIdentification and the abetFilename
        /// </summary>
        /// <returns>Returns bit indicating whether function was successful.</returns>
        /// <param name="abetList">List of Abet information.</param>
        /// <param name="fileGuid">File GUID for SessionIdentifier.</param>
        /// <param name="abetFile">Abet filename without path. Abet file is expected to be in the same folder as the BRANELOR file.</param>
        /// <param name="sid">SessionIdentifier</param>
        /// <param name="ignoreVideo">Indicate wether to exit with success if no video file is present.</param>
        public static bool IsCorrespondingAbetFile(List<Tuple<string, TormeraSessionIdentifier>> abetList, Guid fileGuid,
	        out string abetFile, out TormeraSessionIdentifier sid, bool ignoreVideo)
        {
	        // On a match, abetFile is the full path stored in the list; when nothing matches it
	        // stays empty and sid is null.
	        abetFile = string.Empty;

	        foreach (var cSi in abetList)
	        {
		        // Entries whose Guid could not be parsed are skipped, so an empty Guid never
		        // matches.
		        if (!cSi.Item2.IsValid) continue;
		        if (cSi.Item2.Guid != fileGuid) continue;
		        abetFile = cSi.Item1;
		        sid = cSi.Item2;
		        // The sid object in the list is changed in place, so the list entry now carries
		        // the file name too.
		        sid.AbetFilename = abetFile;
                if (ignoreVideo) return true;
                // Only the first entry with a matching Guid is examined; a later duplicate with a
                // video name is never considered.
                if (string.IsNullOrEmpty(sid.VideoFilename)) return false;
                return true;
	        }

	        sid = null;
	        return false;
        }

        public static Tuple<ResultTuple, List<Tuple<string, TormeraSessionIdentifier>>> ListAbetFiles(string pathToTormeraAbetFiles)
        {
            var searchSubdirectories = false;
            var abetList = new List<Tuple<string, TormeraSessionIdentifier>>();
            
            var tormeraFileFolder = new DirectoryInfo(pathToTormeraAbetFiles);
            ResultTuple resTup;

            if (tormeraFileFolder.Exists)
            {
                // Recursion into subfolders is controlled by searchSubdirectories, which is always
                // false here, so only the given folder is searched.
                ListAbetFilesSpecificDirectory(pathToTormeraAbetFiles, abetList, searchSubdirectories);
                // An existing folder with no readable event files is reported as a failure, not as
                // an empty success.
                resTup = abetList.Count == 0 ? ResultTuple.CreateFailTuple("No " + AbetFileExtension + " data files found") : ResultTuple.CreateOkTuple(); 
            }
            else
            {
                // The message uses only the last folder name, not the full path.
                resTup = ResultTuple.CreateFailTuple("Directory " + tormeraFileFolder.Name + " does not exist");
            }

            return Tuple.Create(resTup, abetList);
        }

        /// <summary>
        /// workhorse for ListAbetFiles
        /// </summary>
        /// <param name="dirPath">Directory path.</param>
        /// <param name="abetList">Abet list.</param>
        /// <param name="searchSubdirectories">Whether subdirectories are searched as well.</param>
        private static void ListAbetFilesSpecificDirectory(string dirPath, List<Tuple<string, TormeraSessionIdentifier>> abetList, bool searchSubdirectories)
        {
            FileInfo[] files = null;
            var directory = new DirectoryInfo(dirPath);
            try
            {
                // A folder that cannot be read is treated like a folder with no files rather than
                // raising an error.
                files = directory.GetFiles("*." + AbetFileExtension);
            }
            catch (UnauthorizedAccessException)
            {
            }

            if (files != null)
            {
                foreach (var file in files)
                {
                    // The search pattern can also return longer extensions that start with "xml",
                    // so the exact extension is checked again.
                    if (file.Extension != "." + AbetFileExtension) continue;
                    // Files that are not LiEvent documents, that fail to parse or that hold no session
                    // identifier are skipped.
                    if (!GetSessionIdentifierFromAbetFile(file.FullName, out var sessionId)) continue;
                    abetList.Add(Tuple.Create(file.FullName, sessionId));
                    // use the initial filepath from GUI selection. The video files are not necessarily located at the ABET file path
                    if (!string.IsNullOrEmpty(sessionId.VideoFilename)) sessionId.PathToVideoFiles = dirPath;
                }

                // Subfolders are searched only when the folder's own files could be listed, and
                // every deeper level is always searched too.
                if (searchSubdirectories)
                {
                    var dirList = directory.GetDirectories();

                    foreach (var t in dirList)
                    {
                        ListAbetFilesSpecificDirectory(t.FullName, abetList, true);
                    }
                }
            }
        }


        /// <summary>
        /// Lists the video files in the data file directory and in the video file directory.
        /// </summary>
        /// <returns>The video file infos.</returns>
        /// <param name="fileDir">Directory of the data files.</param>
        /// <param name="pathToTormeraVideoFiles">Directory of the video files.</param>
        public static List<TormeraVideoFileInfo> ListVideoFiles(string fileDir, string pathToTormeraVideoFiles)
        {
            var videoList = new List<TormeraVideoFileInfo>();
            // Only "avi" files are collected.
            foreach (var videoExt in new[] {"avi"}){
                var tormeraFileFolder = new DirectoryInfo(fileDir);            
                if (Directory.Exists(tormeraFileFolder.FullName)){
                    var vidFiles = tormeraFileFolder.GetFiles("*." + videoExt);
                    foreach (var vf in vidFiles)
                        {
                            // Checked again because the search pattern can also return longer
                            // extensions that start with the requested one.
                            if (vf.Extension != "." + videoExt) continue;
                            var tormeraVideo = new TormeraVideoFileInfo {Filename = vf.FullName};
                            videoList.Add(tormeraVideo);
                        }
                }

                // The folders are compared as plain strings, so the same folder written two ways
                // is searched twice and its files are listed twice.
                if (fileDir != pathToTormeraVideoFiles)
                {
                    var tormeraVideoFolder = new DirectoryInfo(pathToTormeraVideoFiles);
                    if (Directory.Exists(tormeraVideoFolder.FullName))
                    {
                        var vidFiles = tormeraVideoFolder.GetFiles("*." + videoExt);
                        foreach (var vf in vidFiles)
                        {
                            if (vf.Extension != "." + videoExt) continue;
                            var tormeraVideo = new TormeraVideoFileInfo {Filename = vf.FullName};
                            videoList.Add(tormeraVideo);
                        }
                    }
                }
            }
            
            return videoList;
        }

        public static void CheckIfAbetFileIsFound(Guid fileGuid, string pathToDataFiles, string pathToTormeraAbetFiles, string pathToTormeraVideoFiles,
	        ref TormeraSessionIdentifier sid,  ref string abetFile, ref string videoFile, out bool letUserSelectAbetfile, out bool letUserSelectVideoFile)
        {
	        // The data folder is searched before the separate event folder, so a match in the data
	        // folder always takes precedence.
	        var resTupAbet           = ListAbetFiles(pathToDataFiles);
            var checkOtherDirectory  = pathToDataFiles != pathToTormeraAbetFiles;
	        Tuple<ResultTuple, List<Tuple<string, TormeraSessionIdentifier>>> resTupAbetOutside = null;
	        if (checkOtherDirectory) resTupAbetOutside = ListAbetFiles(pathToTormeraAbetFiles);

	        letUserSelectAbetfile = true;
	        if (resTupAbet.Item1.IsOK() &&
              IsCorrespondingAbetFile(resTupAbet.Item2, fileGuid, out var abetFilename, out sid, true)) {
		        // abetFilename is already a full path, so Path.Combine returns it unchanged.
		        abetFile = Path.Combine(pathToDataFiles, abetFilename);
		        letUserSelectAbetfile = false;
	        }
	        else if (checkOtherDirectory && letUserSelectAbetfile && resTupAbetOutside != null && resTupAbetOutside.Item1.IsOK())
	        {
		        if (IsCorrespondingAbetFile(resTupAbetOutside.Item2, fileGuid, out var abetFilenameOutside, out sid, true)) {
			        abetFile = Path.Combine(pathToTormeraAbetFiles, abetFilenameOutside);
			        letUserSelectAbetfile = false;
		        }
	        }
	        
	        letUserSelectVideoFile = true;

	        // video files - tormera files
	        var videoInfo = ListVideoFiles(pathToDataFiles, pathToTormeraVideoFiles);
	        // sid is null when no event file matched, so no video can be found and the user must
	        // choose one.
	        if (sid != null)
	        {
		        foreach (var vidFile in videoInfo)
		        {
			        // Matched by file name only; the first listed file with that name wins, with
			        // files in the data folder listed before the video folder.
			        if (vidFile.FilenameWithoutPath != Path.GetFileName(sid.VideoFilename)) continue;
			        // The directory where the video was actually found replaces the one set while
			        // listing.
			        sid.PathToVideoFiles = vidFile.DiretoryName; 
			        sid.VideoFilename     = vidFile.FilenameWithoutPath;
			        videoFile            = Path.Combine(vidFile.DiretoryName, vidFile.FilenameWithoutPath);
			        letUserSelectVideoFile = false;
			        break;
		        }
	        }
        }
        
        /// <summary>
        /// Reads the session identifier from an abet file.
        /// </summary>
        /// <param name="filename">Abet file name.</param>
        /// <param name="sid">sid.</param>
        /// <returns>Whether the file is a readable LiEvent file with a session identifier.</returns>
        private static bool GetSessionIdentifierFromAbetFile(string filename, out TormeraSessionIdentifier sid)
        {
	        sid = null;

	        if (!File.Exists(filename)) return false;
	        try
	        {
		        var doc = XDocument.Load(filename);
		        // A well-formed XML file with any other root element is rejected.
		        if (doc.Root == null || doc.Root.Name != "LiEvent") return false;
		        foreach (var element in doc.Root.Elements("ExportInformation")) {
			        var param = element.Element("SessionIdentifier");
			        var tormeraString = param == null ? string.Empty : param.Value;
			        // When several ExportInformation elements exist, the last one wins; with none,
			        // sid stays null and false is returned.
			        sid = new TormeraSessionIdentifier(tormeraString);
		        }
		        return sid != null;
	        } catch (Exception) {
		        return false;
	        }
        }
        #endregion

        #region ABET HANDLING
        /// <summary>
		/// Gets the tormera event names.
		/// </summary>
		/// <returns>The tormera event names.</returns>
		/// <param name="events">Events.</param>
		public static List<string> GetTormeraEventNames(Events events)
		{
			List<string> tormeraEventNames = new List<string>();
			foreach (string name in events.MarkerNames) {
				tormeraEventNames.Add (name);
			}
			return tormeraEventNames;
		}

		/// <summary>
		/// Gets the tormera event names.
		/// </summary>
		/// <returns>The tormera event names.</returns>
		public List<string> GetTormeraEventNames()
		{
			var tormeraEventNames = new List<string>();
			foreach (string name in abetEvents.MarkerNames) {
				tormeraEventNames.Add (name);
			}
			return tormeraEventNames;
		}

		/// <summary>
		/// Gets the number of event channels.
		/// </summary>
		/// <returns>The number of event channels.</returns>
		/// <param name="abetFile">Abet File</param>
		public static int GetNumberOfEventChannelsInFile (string abetFile)
		{
			return GetNumberOfEventChannels(Events.FromFile (abetFile));
		}

		/// <summary>
		/// Gets the number of event channels.
		/// </summary>
		/// <returns>The number of event channels.</returns>
		/// <param name="events">Events.</param>
		public static int GetNumberOfEventChannels(Events events)
		{
			// The count of marker names is also the number of channel indexes used for Guid
			// lookup.
			return events.MarkerNames.Count();
		}

		/// <summary>
		/// Gets the number of event channels.
		/// </summary>
		/// <returns>The number of event channels.</returns>
		public int GetNumberOfEventChannels()
		{
			return abetEvents.MarkerNames.Count();
		}

		/// <summary>
		/// Gets the guids for events in file.
		/// </summary>
		/// <returns>The guids for events in file.</returns>
		/// <param name="abetFile">Abet File.</param>
		public static List<Guid> GetGuidsForEventsInFile (string abetFile)
		{
			var guids = new List<Guid> ();
			var events = Events.FromFile (abetFile);

			var nBits = GetNumberOfEventChannels (events);
			// Channel indexes run from 0 up; more than 20 channels makes the Guid lookup throw.
			for (var i=0; i<nBits; i++) {
				var g = AbetGuidManager.GetGuidForAbetChannel (i);
				guids.Add (g);
			}
			return guids;
		}


		/// <summary>
		/// Gets all events for marker index.
		/// </summary>
		/// <returns>The all events for marker index.</returns>
		/// <param name="indexInMarkerNames">Index in the list of MarkerNames.</param>
		/// <param name="withCorrection">Specifies whether the CorrectionDuration should be applied.</param>
		public List<Tuple<long, long>> GetAllEventsForMarkerIndex (int indexInMarkerNames, bool withCorrection) {
			var arrayOfEvents = new List<Tuple<long,long>> ();
			var tormeraEventNames = GetTormeraEventNames ();
			// Throws when the index is outside the marker name list.
			var selectedEventName = tormeraEventNames [indexInMarkerNames];
			var markers = abetEvents.GetMarkers (selectedEventName);
			foreach (Marker m in markers) {
				// With correction the scaled values, which take CorrectionDuration into account,
				// are returned; otherwise the raw values.
				arrayOfEvents.Add (withCorrection ? Tuple.Create (m.StartTimeScaled, m.DurationScaled) : Tuple.Create (m.StartTime, m.Duration));
			}
			return arrayOfEvents;
		}
        #endregion
    }
}
