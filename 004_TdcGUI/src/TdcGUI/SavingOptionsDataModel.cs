/*
 * Holds the choices for where and how histogram and timestamp results are saved, and turns them
 * into file names. The constructor leaves both save modes and the timestamp format at Null, so
 * SetDefaultValues or explicit assignment must come before HistogramFileName or
 * GetTimestampsFileName, which throw on Null. Every name goes through BuildFilename with a mode, a
 * label and an extension. Only SavingDirectory raises a change notification.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using static Util.UtilFunctions;

namespace TdcGUI
{
    [Serializable]
    public class SavingOptionsDataModel : Util.Notifier
    {
        /// <summary>
        /// Each match of these characters is replaced by an underscore in the sub-path given to
        /// SetDefaultSavingDirectory.
        /// </summary>
        private static readonly Regex RegexValidDirectoryName = new Regex(@"[<>\\/:*?""]");
        #region ToString
        /// <summary>
        /// Multi-line summary; the timestamp label and AreRefIndexSaved are not included.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("---SavingOptions::---");
            sb.AppendLine("[CurrentDirectory: " + NullableObjToString(SavingDirectory) + "]");
            sb.AppendLine("[FileNameLabel: " + NullableObjToString(HistogramFileNameLabel) + "]");
            sb.AppendLine($"[HistogramSaveMode: {HistogramSaveMode }]");
            sb.AppendLine($"[TimestampsSaveMode: {TimestampsSaveMode }]");
            sb.AppendLine($"[SaveFormat: {TimestampsFormat }]");
            sb.AppendLine($"[SaveTimestamps: {AreTimestampsSaved.NullableStructToString() } SaveHistograms: {AreHistogramsSaved.NullableStructToString()}]");
            sb.Append("---------------------");
            return sb.ToString();
        }
        #endregion
        #region Fields
        /// <summary>
        /// Backing field of SavingDirectory; writing it directly skips the change notification.
        /// </summary>
        public string currentDirectory;
        #endregion 
        #region Constructor
        public SavingOptionsDataModel() : base()
        {
            HistogramSaveMode = SaveMode.Null;
            TimestampsSaveMode = SaveMode.Null;
            TimestampsFormat = TimestampsFormat.Null;
        }
        #endregion
        #region Methods
        public void SetDefaultSavingDirectory(string subPath="")
        {
            // For example "run:1/a" becomes "run_1_a", so slashes cannot add extra folder levels
            // under the Personal folder.
            subPath = RegexValidDirectoryName.Replace(subPath, "_");
            SavingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal) , subPath);
        }
        public void SetDefaultValues()
        {
            HistogramSaveMode = SaveMode.FileOverwrite;
            TimestampsSaveMode = SaveMode.FileOverwrite;
            TimestampsFormat = TimestampsFormat.Text;
            // An empty sub-path makes Path.Combine return the Personal folder itself.
            SetDefaultSavingDirectory("");
            HistogramFileNameLabel = "Results_Histogram";
            TimestampsFileNameLabel = "Results_Timestamps";
            AreTimestampsSaved = false;
            AreHistogramsSaved = true;
            AreRefIndexSaved = false;
        }

        /// <summary>
        /// Returns only the file name, never the full path.
        /// </summary>
        private string BuildFilename(SaveMode mode, string label, string ext)
        {
            switch (mode)
            {
                case SaveMode.FileOverwrite:
                case SaveMode.FileAppend:
                    return label+ ext;
                case SaveMode.FileWithDate:
                    // Appends an underscore, the date as year-month-day, a literal T, then
                    // hours_minutes_seconds, with no colons.
                    return $"{label}{DateTime.Now:_yyyy-MM-ddTHH_mm_ss}{ext}";
                case SaveMode.FileWithCounter:
                    string fileName;
                    string filePath;
                    int count = 0;
                    // The counter starts at 1 and rises until no such file exists in
                    // SavingDirectory; with label_1 and label_2 present, label_3 is returned.
                    do
                    {
                        count++;
                        fileName = $"{label}_{count}{ext}";
                        filePath = Path.Combine(SavingDirectory,fileName);
                    } while (File.Exists(filePath));
                    return fileName;
                case SaveMode.Null:
                    throw new TdcGUIException("SaveMode must have a value different from SaveMode.Null before using this method",TdcGUIExcTag.NullEnum);
                default:
                    throw new TdcGUIException("SaveMode unimplemented", TdcGUIExcTag.EmptyTag);
            }
        }
        #endregion
        #region Properties
        public string SavingDirectory
        {
            get => currentDirectory;
            // Raises the notification even when the value is unchanged.
            set {
                currentDirectory = value;
                OnPropertyChanged("SavingDirectory");
            }
        }
        public SaveMode HistogramSaveMode{ get; set; }
        public SaveMode TimestampsSaveMode{ get; set; }
        public TimestampsFormat TimestampsFormat{ get; set; }
        public bool? AreTimestampsSaved{ get; set; }
        public bool? AreHistogramsSaved{ get; set; }
        public bool? AreRefIndexSaved{ get; set; }
        public string HistogramFileNameLabel{ get; set; }
        public string TimestampsFileNameLabel { get; set; }
        /// <summary>
        /// Recomputed on every read, so with date or counter modes two reads can give different
        /// names.
        /// </summary>
        public string HistogramFileName => BuildFilename(HistogramSaveMode, HistogramFileNameLabel, HistogramFileExtention);
        public string HistogramFileExtention => ".csv";
        public string TimestampsFileExtention
        {
            get
            {
                // Null and any other unlisted format fall to the default branch and throw.
                switch (TimestampsFormat)
                {
                    case TimestampsFormat.Text:             return ".txt";
                    case TimestampsFormat.Binary:           return ".bin";
                    default: throw new TdcGUIException($"TimestampsFormat '{TimestampsFormat}' unimplemented", TdcGUIExcTag.EmptyTag);
                }
            }
        }
        public string GetTimestampsFileName(int channel)
        {
            // For example the label "Results_Timestamps", channel 2 and Text format in overwrite
            // mode give "Results_Timestamps_C2.txt".
            return BuildFilename(TimestampsSaveMode, $"{TimestampsFileNameLabel}_C{channel}", TimestampsFileExtention);
        }
        #endregion
    }
}
