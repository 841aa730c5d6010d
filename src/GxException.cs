/*
 * Defines the add-in's exception hierarchy: a serializable base that carries a level and a help
 * keyword, and derived types for datastore, database connection, connection-open, operation and
 * SQL errors. The base's GetObjectData writes the level as a byte under "ExcLevel", and each
 * derived serialization constructor reads it back from that key after the base data is restored.
 * HelpKeyword returns HelpLink unless overridden, which the derived constructors taking a helplink
 * argument fill in. GxDbCnnOpenFailed instead always points to the settings help entry.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Drametix.GeODinXtn.UI;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Drametix.GeODinXtn
    {
    /// <summary>
    /// Base of the add-in's exceptions, with a level and a help keyword.
    /// </summary>
    [System.Serializable]
    public class GxException : System.Exception
        {
        public GxException()
            {
            }
        public GxException(string message) : base(message)
            {
            }
        public GxException(string message, System.Exception inner) : base(message, inner)
            {
            }
        /// <summary>
        /// Only the constructors that take a level set ExcLevel; the others leave it at the enum's
        /// default value, the one numbered zero.
        /// </summary>
        public GxException(enumExcLevel level, string message, System.Exception inner) : base(message, inner)
            {
            ExcLevel = level;
            }
        protected GxException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        /// <summary>
        /// Adds the level to the base exception data so the derived serialization constructors can
        /// read it back with GetByte under the same key.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
            base.GetObjectData(info, context);
            // Stored as a byte, so a level round-trips only if its numeric value fits in 0 to 255.
            info.AddValue("ExcLevel", (byte)ExcLevel);
            }
        /// <summary>
        /// Settable only from this class and its subclasses, which assign it in their constructors.
        /// </summary>
        public enumExcLevel ExcLevel { get; protected set; }
        /// <summary>
        /// By default the keyword is whatever HelpLink holds, which the derived constructors that
        /// take a helplink argument fill in.
        /// </summary>
        public virtual string HelpKeyword
            {
            get { return HelpLink; }
            }
        }

    // *************************************************** GxHelpIndex

    public static class GxHelpIndex
        {
        /// <summary>
        /// Help keyword returned by GxDbCnnOpenFailed, whatever its HelpLink holds.
        /// </summary>
        public const string GxSettings = "GxSettings";
        }

    /// <summary>
    /// Adds a constructor that also takes a help link; since HelpKeyword is not overridden here,
    /// that link is what it returns.
    /// </summary>
    [System.Serializable]
    class GxDatastoreException : GxException
        {
        public GxDatastoreException() 
            {
            }
        public GxDatastoreException(string message) : base(message) 
            {
            }
        public GxDatastoreException(string message, System.Exception inner) : base(message, inner)
            {
            }
        public GxDatastoreException(enumExcLevel level, string message, System.Exception inner) : base(message, inner)
            {
            ExcLevel = level;
            }
        public GxDatastoreException(enumExcLevel level, string message, System.Exception inner, string helplink) : base(message, inner)
            {
            ExcLevel = level;
            base.HelpLink = helplink;
            }
        protected GxDatastoreException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            // The level is read back as a byte under the key "ExcLevel", as GxException writes it.
            ExcLevel = (enumExcLevel) info.GetByte("ExcLevel");
            }
        }
    [System.Serializable]
    class GxDbCnnException : GxException
        {
        public GxDbCnnException()
            {
            }
        public GxDbCnnException(string message) : base(message)
            {
            }
        public GxDbCnnException(string message, System.Exception inner) : base(message, inner)
            {
            }
        /// <summary>
        /// The inner exception defaults to null here, so a level and message alone are enough to
        /// construct it.
        /// </summary>
        public GxDbCnnException(enumExcLevel level, string message, System.Exception inner = null) : base(message, inner)
            {
            ExcLevel = level;
            }
        public GxDbCnnException(enumExcLevel level, string message, System.Exception inner, string helplink) : base(message, inner)
            {
            ExcLevel = level;
            base.HelpLink = helplink;
            }
        /// <summary>
        /// The base constructor restores the message and inner exception first, then the level is
        /// read; GetByte throws a SerializationException if the key is absent.
        /// </summary>
        protected GxDbCnnException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            ExcLevel = (enumExcLevel) info.GetByte("ExcLevel");
            }
        }

    // *************************************************** GxDbCnnOpenFailed

    [System.Serializable]
    class GxDbCnnOpenFailed : GxDbCnnException
        {
        public GxDbCnnOpenFailed()
            {
            }
        public GxDbCnnOpenFailed(string message) : base(message)
            {
            }
        public GxDbCnnOpenFailed(string message, System.Exception inner) : base(message, inner)
            {
            }
        /// <summary>
        /// Calls the two-argument base constructor and sets the level itself rather than going
        /// through the base's level constructor.
        /// </summary>
        public GxDbCnnOpenFailed(enumExcLevel level, string message, System.Exception inner = null) : base(message, inner)
            {
            ExcLevel = level;
            }
        public GxDbCnnOpenFailed(enumExcLevel level, string message, System.Exception inner, string helplink) : base(message, inner)
            {
            ExcLevel = level;
            base.HelpLink = helplink;
            }
        protected GxDbCnnOpenFailed(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            ExcLevel = (enumExcLevel) info.GetByte("ExcLevel");
            }
        /// <summary>
        /// Always reports the settings keyword, even when a help link was passed to the
        /// constructor, so HelpLink and HelpKeyword can differ for this type.
        /// </summary>
        public override string HelpKeyword
            {
            get { return GxHelpIndex.GxSettings; }
            }
        }
        
    // *************************************************** GxOperationException

    [System.Serializable]
    public class GxOperationException : GxException
        {
        public GxOperationException()
            {
            }
        public GxOperationException(string message) : base(message)
            {
            }
        public GxOperationException(string message, System.Exception inner) : base(message, inner)
            {
            }
        public GxOperationException(enumExcLevel level, string message, System.Exception inner) : base(message, inner)
            {
            ExcLevel = level;
            }
        /// <summary>
        /// Sets HelpLink after the base constructor has run; HelpKeyword is not overridden here, so
        /// it returns this link.
        /// </summary>
        public GxOperationException(enumExcLevel level, string message, System.Exception inner, string helplink) : base(message, inner)
            {
            ExcLevel = level;
            base.HelpLink = helplink;
            }
        /// <summary>
        /// Same restore step as the other derived types: base data first, then the byte-stored
        /// level cast back to enumExcLevel.
        /// </summary>
        protected GxOperationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            ExcLevel = (enumExcLevel) info.GetByte("ExcLevel");
            }
        }

    // *************************************************** GxSqlException

    [System.Serializable]
    class GxSqlException : GxException
        {
        public GxSqlException()
            {
            }
        public GxSqlException(string message) : base(message)
            {
            }
        public GxSqlException(string message, System.Exception inner) : base(message, inner)
            {
            }
        public GxSqlException(enumExcLevel level, string message, System.Exception inner) : base(message, inner)
            {
            ExcLevel = level;
            }
        /// <summary>
        /// Mirrors the help-link constructors of the other types; this type keeps the base
        /// HelpKeyword, so the link passed here is what it returns.
        /// </summary>
        public GxSqlException(enumExcLevel level, string message, System.Exception inner, string helplink) : base(message, inner)
            {
            ExcLevel = level;
            base.HelpLink = helplink;
            }
        /// <summary>
        /// The level is read as a byte under "ExcLevel", as in the other types and as GxException
        /// writes it.
        /// </summary>
        protected GxSqlException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            ExcLevel = (enumExcLevel) info.GetByte("ExcLevel");
            }
        }
    }
