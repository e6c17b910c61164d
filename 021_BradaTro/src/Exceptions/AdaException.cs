/*
 * Exception that sets the inherited localized ID to "ERROR.ADA." followed by an error name, and
 * the event ID to the error's number; AdaError.AuthenticationFailed gives
 * "ERROR.ADA.AuthenticationFailed" and 7102.
 */
using LANDETRO.Common;
using System;
using System.Runtime.Serialization;

namespace BradaTro.Exceptions;

[Serializable]
public class AdaException : LocalizedException
{
    protected string LocalizedPrefix
    {
        get { return "ERROR.ADA"; }
    }

    public AdaException()
        : base(AdaError.Unknown.ToString())
    {
        this.strLocalizedID = this.LocalizedPrefix + '.' + AdaError.Unknown.ToString();
        this.iEventID = (int)AdaError.Unknown;
    }

    public AdaException(AdaError error)
        : base(error.ToString())
    {
        this.strLocalizedID = this.LocalizedPrefix + '.' + error.ToString();
        this.iEventID = (int)error;
    }

    /// <summary>
    /// A free-text error keeps the Unknown event ID 7101 and is appended to the key as given; a
    /// null string throws before the base constructor runs.
    /// </summary>
    public AdaException(string error)
        : base(error.ToString())
    {
        this.strLocalizedID = this.LocalizedPrefix + '.' + error;
        this.iEventID = (int)AdaError.Unknown;
    }

    public AdaException(string error, Exception inner)
        : base(error.ToString(), inner)
    {
        this.strLocalizedID = this.LocalizedPrefix + '.' + error;
        this.iEventID = (int)AdaError.Unknown;
    }

    public AdaException(AdaError error, Exception inner)
        : base(error.ToString(), inner)
    {
        this.strLocalizedID = this.LocalizedPrefix + '.' + error.ToString();
        this.iEventID = (int)error;
    }

    /// <summary>
    /// Used when the exception is deserialized; restoring its state is left to the base class.
    /// </summary>
    protected AdaException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
