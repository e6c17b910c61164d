/*
 * Defines plain value types for the web-service namespace: four enums that each pin their first
 * member to zero and number the rest upward in declaration order, plus a serializable struct of
 * public fields describing one database connection.
 */
using System;

namespace BradaTro.WebServices
{
    //====================================================================================================
    public enum AddressType
    {
        From = 0,
        To,
        CC,
        EFrom,
        ETo,
        EExportOwner,
        UnknownAddress,
        /// <summary>
        /// Sender follows UnknownAddress and so takes the value 7; inserting members above it would
        /// shift the numbers of any values already stored.
        /// </summary>
        Sender
    }

    //====================================================================================================
    public enum BodyType
    {
        Txt = 0,
        Html,
        Empty
    }

    //====================================================================================================
    [Serializable]
    public struct ConnectionName
    {
        public string DatabaseName;
        public string DatabaseId;
        public BradaTro.CS.DatabaseType DatabaseType;
        public bool IsActive;
    }

    //====================================================================================================
    public enum MessageDirection
    {
        Imported = 0,
        Internal,
        Inbound,
        Outbound,
        Mixed,
        Unknown
    }

    //====================================================================================================
    public enum TagType
    {
        SystemTag = 0,
        CustomTag,
        UserTag,
        None
    }
}//BradaTro.WebServices
