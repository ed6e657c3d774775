namespace PLMusicFileCollecter {
    #region CLASS_FILEINFO
    /// <summary>
    /// Class as for FileInfo as for each file data
    /// The items of this class are bound to each cell of list view panel
    /// </summary>
    public class MusicFileInfo : BindableBase {
        #region MEMBER_VARAIABLE        
        private bool isFileChecked;
        private int indexNum;
        private string indexStr;
        private string sourceFolder;
        private string sourceFile;
        private string sourceFileExt;
        /// <summary>
        /// Stored as a display string, not a number; see the SourceFileSize property.
        /// </summary>
        private string sourceFileSize;
        private string destFolder;
        private string destFile;
        private string comment;
        private bool isRowValid;
        private bool isRowSelected;
        #endregion
        #region CONSTRUCTOR
        // ### Constructor ###
        public MusicFileInfo(bool _IsFileChecked,
                          int _IndexNum, string _IndexStr,
                          string _SourceFolder, string _SourceFile, string _SourceFileExt, string _SourceFileSize,
                          string _DestFolder, string _DestFile, string _Comment, bool _IsRowValid, bool _IsRowSelected) {
            // Assignments go through the property setters rather than the fields, so each value
            // passes through SetProperty even during construction; nothing is bound to the screen
            // yet, so no listener sees these.
            this.IsFileChecked = _IsFileChecked;
            this.IndexNum = _IndexNum;
            // IndexStr is set independently of IndexNum, so changing one later does not update the
            // other; callers must keep the two in step.
            this.IndexStr = _IndexStr;
            this.SourceFolder = _SourceFolder;
            this.SourceFile = _SourceFile;
            this.SourceFileExt = _SourceFileExt;
            // The size is kept as text already formatted for display, so sorting or summing sizes
            // needs the original byte count rather than this value.
            this.SourceFileSize = _SourceFileSize;
            this.DestFolder = _DestFolder;
            this.DestFile = _DestFile;
            this.Comment = _Comment;
            this.IsRowValid = _IsRowValid;
            this.IsRowSelected = _IsRowSelected;
        }
        #endregion
        #region PROPERTY
        /* ### INTERFACE ### */
        /// <summary>
        /// Get or Set to file is checked
        /// </summary>
        public bool IsFileChecked {
            get { return this.isFileChecked; }
            // The name passed must match the property name exactly, because WPF bindings look up
            // the changed property by this string; a misspelling leaves the checkbox cell stale
            // without any error.
            set { this.SetProperty(ref this.isFileChecked, value, "IsFileChecked"); }
        }
        /// <summary>
        /// Get or Set to Index Number
        /// </summary>
        public int IndexNum {
            get { return this.indexNum; }
            // Renaming a property requires updating its string here too, since the literal is not
            // checked against the property at compile time.
            set { this.SetProperty(ref this.indexNum, value, "IndexNum"); }
        }
        /// <summary>
        /// Get or Set to Index string
        /// </summary>
        public string IndexStr {
            get { return this.indexStr; }
            set { this.SetProperty(ref this.indexStr, value, "IndexStr"); }
        }
        /// <summary>
        /// Get or Set to source folder
        /// </summary>
        public string SourceFolder {
            get { return this.sourceFolder; }
            set { this.SetProperty(ref this.sourceFolder, value, "SourceFolder"); }
        }
        /// <summary>
        /// Get or Set to source file name
        /// </summary>
        public string SourceFile {
            get { return this.sourceFile; }
            set { this.SetProperty(ref this.sourceFile, value, "SourceFile"); }
        }
        /// <summary>
        /// Get or Set to source file extension
        /// </summary>
        public string SourceFileExt {
            get { return this.sourceFileExt; }
            set { this.SetProperty(ref this.sourceFileExt, value, "SourceFileExt"); }
        }
        /// <summary>
        /// Get or Set to source file size
        /// </summary>
        public string SourceFileSize {
            get { return this.sourceFileSize; }
            // Holds display text, not a byte count; comparing two of these as strings orders "9
            // KB" after "10 KB".
            set { this.SetProperty(ref this.sourceFileSize, value, "SourceFileSize"); }
        }
        /// <summary>
        /// Get or Set to destination folder
        /// </summary>
        public string DestFolder {
            get { return this.destFolder; }
            set { this.SetProperty(ref this.destFolder, value, "DestFolder"); }
        }
        /// <summary>
        /// Get or Set to destination file name
        /// </summary>
        public string DestFile {
            get { return this.destFile; }
            set { this.SetProperty(ref this.destFile, value, "DestFile"); }
        }
        /// <summary>
        /// Get or Set to comment
        /// </summary>
        public string Comment {
            get { return this.comment; }
            set { this.SetProperty(ref this.comment, value, "Comment"); }
        }
        /// <summary>
        /// Get or Set to row valid flag
        /// </summary>
        public bool IsRowValid {
            // This flag and IsRowSelected are only stored and announced here; whatever decides
            // validity or selection lives with the caller, which must set them itself.
            get { return this.isRowValid; }
            set { this.SetProperty(ref this.isRowValid, value, "IsRowValid"); }
        }
        /// <summary>
        /// Get or Set to row selection flag
        /// </summary>
        public bool IsRowSelected {
            get { return this.isRowSelected; }
            set { this.SetProperty(ref this.isRowSelected, value, "IsRowSelected"); }
        }
        #endregion
    }
    #endregion
}
