/*
 * Represents a link to a file-based data source whose path may contain a database-root token. The
 * resolved path, info text and error state are derived from it on every read.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Drametix.GeODinXtn
{
    public class GoLnkADC : GoItem
    {
        public string ADC_TYPE;
        public string ADC_NAME;
        public string ADC_FILE;

        public GoLnkADC(GoDataBase dbRef, string prjID, string name)
            : base(enumResxImgCode.GoLnkADC, name, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString()) 
        {
            DbRef = dbRef;
            PrjID = prjID;
            lazyLoadChildren = false;
        }

        /// <summary>
        /// Info always reports the resolved file; the value stored by the setter is never read back
        /// by this getter.
        /// </summary>
        public override string Info { get { return File; } set { base.Info = value; } }

        public override string ExceptionText
        { 
            get
            {
                string excText;
                // These checks run on every read and touch the file system; a stored exception
                // text shows only once the file exists.
                if (string.IsNullOrEmpty(File))
                {
                    excText = "File/Source is not defined";
                }
                else if (!System.IO.File.Exists(File))
                {
                    excText = string.Format("File {0} does not exists!", File);
                }
                else
                {
                    excText = base.ExceptionText;
                }
                return excText;
            }
            set { base.ExceptionText = value; } }
        
        public override bool HasException
        {
            get { return (!string.IsNullOrEmpty(ExceptionText)); }
            set { base.HasException = value; }
        }

        public string File
        {
            get
            {
                string file;
                // Reads DbRef without a null check, so DbRef must be set first. For example,
                // '$%DBROOT$\a.adc' with root 'C:\Db' becomes 'C:\Db\a.adc'.
                if (string.IsNullOrEmpty(DbRef.DbRoot))
                {
                    file = ADC_FILE;
                }else
                {
                    file = (ADC_FILE == null) ? null : ADC_FILE.Replace("$%DBROOT$", DbRef.DbRoot);
                }
                return file;
            }
        }
    }
}
