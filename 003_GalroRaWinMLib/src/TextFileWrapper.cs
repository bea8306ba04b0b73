using System.IO;

namespace GalroRa.WinMLib
{
    /// <summary>
    /// Jednoduchý wrapper nad textovým súborom.
    /// </summary>
    public class TextFileWrapper
    {
        /// <summary>
        /// Nothing is opened until Open is called; Close resets every handle to null so the wrapper
        /// can be opened again.
        /// </summary>
        private string _Path;
        private FileMode _FileMode;
        private FileAccess _FileAccess;
        private FileStream _fs;
        private TextWriter _tw;
        private TextReader _tr;

        /// <summary>
        /// Konstruktor, pripraví objekt na vstupne atributy _Path, _FileMode a _FileAccess, rest necha na
        /// volanie Open() metódy.
        /// </summary>
        /// <param name="Path">Cesta k súboru.</param>
        /// <param name="fm">Mód otvorenia súboru.</param>
        /// <param name="fa">Pristup k súboru.</param>
        public TextFileWrapper(string Path, FileMode fm, FileAccess fa)
        {
            _Path = Path;
            _FileMode = fm;
            _FileAccess = fa;
            _fs = null;
            _tw = null;
            _tr = null;
        }

        /// <summary>
        /// Otvorenie súboru.
        /// </summary>
        public void Open()
        {
            // FileAccess decides which helpers exist: Read gives only Reader, Write only Writer,
            // ReadWrite both, all over the same stream.
            _fs = new FileStream(_Path, _FileMode, _FileAccess);            
            if ((_FileAccess == FileAccess.Read) || (_FileAccess == FileAccess.ReadWrite) )
            {
                _tr = new StreamReader(_fs);
            }
            if ((_FileAccess == FileAccess.Write) || (_FileAccess == FileAccess.ReadWrite))
            {
                _tw = new StreamWriter(_fs);
            }        
        }
        /// <summary>
        /// Otvorenie súboru, v tomto prípade možnosť zadať FM.
        /// </summary>
        /// <param name="fm">Mód otvorenia.</param>
        public void Open(FileMode fm)
        {
            // Same as Open(), but this call's mode replaces the mode given to the constructor.
            _fs = new FileStream(_Path, fm, _FileAccess);
            if ((_FileAccess == FileAccess.Read) || (_FileAccess == FileAccess.ReadWrite))
            {
                _tr = new StreamReader(_fs);
            }
            if ((_FileAccess == FileAccess.Write) || (_FileAccess == FileAccess.ReadWrite))
            {
                _tw = new StreamWriter(_fs);
            }
        }
        
        /// <summary>
        /// Uzavretie súboru.
        /// </summary>
        public void Close()
        {
            // The writer is flushed and closed before the stream so buffered text reaches the
            // file.
            if (_tw != null)
            {
                _tw.Flush();
                _tw.Close();
                _tw = null;
            }
            if (_tr != null)
            {                
                _tr.Close();
                _tr = null;
            }
            if (_fs != null)
            {                
                _fs.Close();
                _fs.Dispose();
                _fs = null;
            }
        }
        /// <summary>
        /// These stay null until Open runs, and after Close; Writer is null for read access and
        /// Reader for write access.
        /// </summary>
        public FileStream File { get { return _fs; } }
        public TextWriter Writer { get { return _tw; } }
        public TextReader Reader { get { return _tr; } }
    }
}
