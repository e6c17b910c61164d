using System;
using System.IO;

namespace Store.Dal.Gateway
{
    internal class FSDirStructure
    {
        #region Internal Vars
        string path;
        string numberRepresentation;
        string millions;
        string thousands;
        string units;
        #endregion

        #region Properties
        public string AbsolutePath { get { return Path.Combine(Path.Combine(path, FSRoot), Level1Dir); } }
        public string FSRoot { get { return millions; } }
        public string Level1Dir { get { return thousands; } }
        public string FileName { get { return units; } }
        #endregion

        /// <summary>
        /// Construct a FSDirStructure from a number. The structure is layed out under the current directory (".")
        /// </summary>
        public FSDirStructure(int number)
        {
            Init(".", number);
        }
        /// <summary>
        /// Construct a FSDirStructure from a path and a number.
        /// </summary>
        public FSDirStructure(string path, int number)
        {
            Init(path, number);
        }

        #region Functions
        private void Init(string path, int number)
        {
            this.path = path;

            // Math.Abs throws on int.MinValue, so that value is converted as is; it is already 11
            // characters with its sign, so the same slices still fit.
            if (number == int.MinValue)
            {
                numberRepresentation = Convert.ToString(number);
            }
            else
            {
                // Pads the magnitude to 10 digits so the three slices below always line up, e.g.
                // 1234567 becomes "0001234567": root "0001", level-one dir "234", file name "567".
                numberRepresentation = String.Format("{0}{1}", (number < 0) ? "-" : "", Convert.ToString(Math.Abs(number)).PadLeft(10, '0'));
            }
            // A leading minus sign shifts every slice one place right and stays in the root part,
            // e.g. -5 gives root "-0000", dir "000", file "005".
            int pad = (number < 0) ? 1 : 0;
            millions = numberRepresentation.Substring(0, 4 + pad);
            thousands = numberRepresentation.Substring(4 + pad, 3);
            units = numberRepresentation.Substring(7 + pad, 3);
        }

        private void CreateStructure()
        {
            Directory.CreateDirectory(AbsolutePath);
        }

        /// <summary>
        /// Returns the absolute path of this instance and creates it (if required). The filename param gets the file name of this instance.
        /// </summary>
        public string CreatePath(out string filename)
        {
            // Creates only the directory chain; the file itself is left for the caller to create
            // from the returned path and name.
            CreateStructure();

            filename = FileName;
            return AbsolutePath;
        }
        /// <summary>
        /// Returns the absolute path of this instance (it doesn't check the existence of such path). The filename param gets the file name of this instance.
        /// </summary>
        public string GetPath(out string filename)
        {
            filename = FileName;
            return AbsolutePath;
        }

        /// <summary>
        /// Checks for the existence of the file represented by this instance
        /// </summary>
        public bool Exists()
        {
            return File.Exists(Path.Combine(AbsolutePath, FileName));
        }
        /// <summary>
        /// Checks for the existence of the file represented by this instance with the passed extension (normally used to check for a secondary storage file)
        /// </summary>
        public bool Exists(string ext)
        {
            return File.Exists(Path.ChangeExtension(Path.Combine(AbsolutePath, FileName), ext));
        }
        #endregion
    }
}
