/*
 * Base class for the tree items. It holds the name, icon code, info text, owning database and
 * project, plus a sort key made of a three-digit icon code prefix and the text. Subclasses
 * override DbRef, Info, Text or NodeOrder to derive them. A reflection helper copies serialized
 * values back into fields.
 */
using Drametix.GeODinXtn.AGP.UI;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace Drametix.GeODinXtn
{
    public class GoItem : IGoItem
    {
        #region private fields
        protected readonly log4net.ILog Log;
        #endregion private fields

        #region constructors
        /// <summary>
        /// Runs the basic constructor first, then attaches the database and project.
        /// </summary>
        public GoItem(enumResxImgCode code, GoDataBase dbRef, string prjID, string name, string loggerName = "")
            :this(code, name, loggerName)
        {
            DbRef = dbRef;
            PrjID = prjID;
        }

        public GoItem(enumResxImgCode code, string name, string loggerName = "")
        {
            // With no logger name given, the logger is named after GoItem itself.
            if (string.IsNullOrEmpty(loggerName))
            {
                loggerName = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString();
            }
            Log = log4net.LogManager.GetLogger(loggerName);
            //
            Name = name;
            Info = name;
            ImgCode = code;
            State = enumGoItemState.Normal;
            NodeOrder = FormatNodeOrder(code, name);
            // Children load lazily by default; leaf subclasses such as GoLayer switch this off.
            lazyLoadChildren = true;
        }
        #endregion constructors


        [System.Xml.Serialization.XmlIgnore]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public virtual GoDataBase DbRef { get; internal set; }
        [System.Xml.Serialization.XmlIgnore]
        public virtual string PkgDesc { get { return ImgCode.ToString(); } }
        [System.Xml.Serialization.XmlIgnore]
        public virtual string PkgID {
            get
            {
                if (DbRef !=null)
                {
                    // Package identity is the owning database's UID; items without a database have
                    // none.
                    return DbRef.DbUID;
                }
                return null;
            }
        }
        /// <summary>
        /// Unlike most properties here, PrjID and Info carry no XmlIgnore, so XmlSerializer writes
        /// them.
        /// </summary>
        public virtual string PrjID { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public virtual string ExceptionText { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public virtual bool HasException { get; set; }


        public virtual string Info { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public enumResxImgCode ImgCode { get; protected set; }

        [System.Xml.Serialization.XmlIgnore]
        public enumGoItemState State { get; protected set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool lazyLoadChildren { get; protected set; }
        
        [System.Xml.Serialization.XmlIgnore]
        public GoNode Node { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public virtual string NodeOrder { get; protected set; }
        [System.Xml.Serialization.XmlIgnore]
        public virtual string Text { get { return Name; } }


        #region private methodes
        protected string FormatNodeOrder(int index, string text)
        {
            // Pads the index to three digits so that keys sort by code first; for example, 7 and
            // 'Alpha' give '007-Alpha', while codes above 999 get a fourth digit.
            return string.Format("{0:D3}-{1}", index, text);
        }
        protected string FormatNodeOrder(enumResxImgCode code, string text)
        {
            return FormatNodeOrder((int)code, text);
        }

        protected void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            System.Reflection.MemberInfo[] members = FormatterServices.GetSerializableMembers(this.GetType(), context);
            System.Reflection.FieldInfo fieldInfo = null;
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            // Each stored entry is matched by name to a serializable field of the runtime type and
            // written into it; entries with no matching field are skipped.
            while (enumerator.MoveNext())
            {
                fieldInfo = members.Where(m => m.Name == enumerator.Name).Select(m => (System.Reflection.FieldInfo)m).FirstOrDefault();
                if (fieldInfo != null)
                {
                    fieldInfo.SetValue(this, info.GetValue(fieldInfo.Name, fieldInfo.FieldType));
                }
            }
        }
        #endregion private methodes
    }
}
