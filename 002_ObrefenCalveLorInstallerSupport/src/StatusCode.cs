/*
 * Keeps an installer's result code and message, three icon lists of 16, 24 and 32 pixels, and a
 * list of status records, all in one shared instance reached through Instance. The constructor
 * loads the same four icons into each list in the order error, warning, info, ok, so an Icon value
 * can serve as the image index in any of the lists. Callers add records through StatusRecords and
 * may call SortRecords to group them by icon, errors first. Dispose releases the three image
 * lists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace Obrefen.CalveLor.Installer.Support
{
    public class StatusCode : IDisposable
    {
        public const int Success = 0;
        public const int Canceled = 1610;
        public const int Failed = 1620;
        public const int LicenseOk = 1630;
        public const int PrerequisitesMissing = 1640;
        public const int RebootRestart = 1650;
        public const int RebootRequired = 3010;

        /// <summary>
        /// Starts as an empty string rather than null, so Message can be read before anything sets
        /// it.
        /// </summary>
        string _returnMessage = string.Empty;
        int _code;
        private ImageList _imageList16 = new ImageList();
        private ImageList _imageList24 = new ImageList();
        private ImageList _imageList32 = new ImageList();
        /// <summary>
        /// Created once and handed out by the StatusRecords getter, so callers add and remove
        /// records on this same collection.
        /// </summary>
        private Collection<StatusRecord> _statusRecords = new Collection<StatusRecord>();

        // Singleton
        private static volatile StatusCode instance;
        /// <summary>
        /// Only used to guard the first creation of the instance in Instance.
        /// </summary>
        private static object syncRoot = new Object();

        public int Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string Message
        {
            get { return _returnMessage; }
            set { _returnMessage = value; }
        }

        public ImageList ImageList16
        {
            get { return _imageList16; }
        }

        public ImageList ImageList24
        {
            get { return _imageList24; }
        }

        public ImageList ImageList32
        {
            get { return _imageList32; }
        }

        /// <summary>
        /// Private so that the only way to get an object is through Instance. The images are added
        /// in the same order as the Icon members, which keeps Icon.Error at index 0 through Icon.Ok
        /// at index 3 in every list.
        /// </summary>
        private StatusCode()
        {
            // Magenta pixels in the bitmaps are drawn as transparent.
            _imageList16.TransparentColor = Color.Magenta;
            _imageList16.ImageSize = new Size(16, 16);
            _imageList16.Images.Add(InstallerSupport.RM.GetObject("error_16") as Bitmap);
            _imageList16.Images.Add(InstallerSupport.RM.GetObject("warning_16") as Bitmap);
            _imageList16.Images.Add(InstallerSupport.RM.GetObject("info_16") as Bitmap);
            _imageList16.Images.Add(InstallerSupport.RM.GetObject("ok_16") as Bitmap);

            _imageList24.TransparentColor = Color.Magenta;
            _imageList24.ImageSize = new Size(24, 24);
            _imageList24.Images.Add(InstallerSupport.RM.GetObject("error_24") as Bitmap);
            _imageList24.Images.Add(InstallerSupport.RM.GetObject("warning_24") as Bitmap);
            _imageList24.Images.Add(InstallerSupport.RM.GetObject("info_24") as Bitmap);
            _imageList24.Images.Add(InstallerSupport.RM.GetObject("ok_24") as Bitmap);

            _imageList32.TransparentColor = Color.Magenta;
            _imageList32.ImageSize = new Size(32, 32);
            _imageList32.Images.Add(InstallerSupport.RM.GetObject("error_32") as Bitmap);
            _imageList32.Images.Add(InstallerSupport.RM.GetObject("warning_32") as Bitmap);
            _imageList32.Images.Add(InstallerSupport.RM.GetObject("info_32") as Bitmap);
            _imageList32.Images.Add(InstallerSupport.RM.GetObject("ok_32") as Bitmap);
        }

        public static StatusCode Instance
        {
            get
            {
                // The first check skips the lock once the instance exists; the second check,
                // inside the lock, stops two threads that both saw null from each building an
                // object.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new StatusCode();
                        }
                    }
                }
                return instance;
            }
        }

        public Collection<StatusRecord> StatusRecords
        {
            get { return _statusRecords; }
        }

        /// <summary>
        /// Insertion sort in ascending IconId order, so errors come first and ok records last. An
        /// empty or one-record list is left as it is. For icons [Ok, Error, Warning, Error]: i=1
        /// moves Error before Ok, i=2 moves Warning before Ok, i=3 shifts Ok and Warning right and
        /// stops behind the first Error, giving [Error, Error, Warning, Ok].
        /// </summary>
        public void SortRecords()
        {
            StatusRecord key;
            int j;
            for (int i = 1; i < _statusRecords.Count; i++)
            {
                key = _statusRecords[i];
                j = i;
                // The strict greater-than stops at an equal icon, so records with the same icon
                // keep their insertion order.
                while ((j > 0) && (_statusRecords[j - 1].IconId > key.IconId))
                {
                    _statusRecords[j] = _statusRecords[j - 1];
                    j--;
                }
                _statusRecords[j] = key;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Only the managed image lists are released, and only when disposing is true; the false
        /// path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _imageList16.Dispose();
                _imageList24.Dispose();
                _imageList32.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// The member order matches the image order loaded in the constructor, so the numeric value
        /// doubles as an image index.
        /// </summary>
        public enum Icon : int
        {
            Error,
            Warning,
            Info,
            Ok,
        };

        public struct StatusRecord : IComparable<StatusRecord>
        {
            string _message;
            string _actionMessage;
            Icon _iconId;
            bool _exitOnError;

            public StatusRecord(Icon iconID, string message, string actionMessage, bool exitOnError)
            {
                _iconId = iconID;
                _message = message;
                _actionMessage = actionMessage;
                _exitOnError = exitOnError;
            }

            #region IComparable<StatusRecord> Members

            /// <summary>
            /// Only the icon is compared; message, action message and exit flag take no part in
            /// ordering or equality.
            /// </summary>
            public int CompareTo(StatusRecord other)
            {
                return _iconId.CompareTo(other._iconId);
            }

            public override bool Equals(object obj)
            {
                if (!(obj is StatusRecord)) return false;
                return CompareTo((StatusRecord)obj) == 0;
            }

            /// <summary>
            /// Returns the icon value, so records that are equal under Equals also get equal hash
            /// codes.
            /// </summary>
            public override int GetHashCode()
            {
                return (int)_iconId;
            }

            /// <summary>
            /// Goes through Equals(object), which boxes the second record and then compares icons
            /// only.
            /// </summary>
            public static bool operator ==(StatusRecord record1, StatusRecord record2)
            {
                return record1.Equals(record2);
            }

            public static bool operator !=(StatusRecord record1, StatusRecord record2)
            {
                return !(record1 == record2);
            }

            public static bool operator <(StatusRecord record1, StatusRecord record2)
            {
                return record1.CompareTo(record2) < 0;
            }

            public static bool operator >(StatusRecord record1, StatusRecord record2)
            {
                return record1.CompareTo(record2) > 0;
            }

            #endregion

            public string Message
            {
                get { return _message; }
                set { _message = value; }
            }

            public string ActionMessage
            {
                get { return _actionMessage; }
                set { _actionMessage = value; }
            }

            public Icon IconId
            {
                get { return _iconId; }
                set { _iconId = value; }
            }

            public bool ExitOnError
            {
                get { return _exitOnError; }
                set { _exitOnError = value; }
            }
        }
    }
}
