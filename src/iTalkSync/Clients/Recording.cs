using System;
using System.Collections.Generic;

namespace iTalkSync.Clients
{
    /// <summary>
    /// One recording on the phone, as listed by GET /recordings.
    /// </summary>
    public class Recording
    {
        private string _id;
        private string _recordingName;
        private string _fileName;
        private string _recordingDate;
        private string _notes;
        private double _duration;
        private long _size;
        private RecordingQuality _quality;

        public Recording(Dictionary<string, object> info)
        {
            this._id = (string)info["id"];
            this._recordingName = (string)info["name"];
            this._fileName = (string)info["file"];
            this._recordingDate = (string)info["date"];
            this._duration = ((Number)info["duration"]).DoubleValue();
            this._size = (long)((Number)info["size"]).DoubleValue();
            this._quality = (RecordingQuality)((Number)info["quality"]).ByteValue();
            this._notes = (string)info["notes"];
        }

        public string Id
        {
            get { return this._id; }
        }

        public string RecordingName
        {
            get { return this._recordingName; }
            set { this._recordingName = value; }
        }

        public string FileName
        {
            get { return this._fileName; }
        }

        public string RecordingDate
        {
            get { return this._recordingDate; }
        }

        public string Notes
        {
            get { return this._notes; }
            set { this._notes = value; }
        }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public double Duration
        {
            get { return this._duration; }
        }

        /// <summary>
        /// File size in bytes.
        /// </summary>
        public long Size
        {
            get { return this._size; }
        }

        public RecordingQuality Quality
        {
            get { return this._quality; }
        }

        public string GetFileSizeString()
        {
            return FormatSize(this._size);
        }

        public string GetDurationString()
        {
            TimeSpan span = TimeSpan.FromSeconds(Math.Round(this._duration));
            if (span.TotalHours >= 1)
            {
                return String.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
            }
            return String.Format("{0}:{1:00}", span.Minutes, span.Seconds);
        }

        internal static string FormatSize(double bytes)
        {
            if (bytes < 1024)
            {
                return String.Format("{0:0} bytes", bytes);
            }
            if (bytes < 1024 * 1024)
            {
                return String.Format("{0:0} KB", bytes / 1024);
            }
            return String.Format("{0:0.0} MB", bytes / (1024 * 1024));
        }
    }
}
