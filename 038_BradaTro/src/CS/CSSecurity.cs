using System;
using System.Xml.Serialization;
using BradaTro.Ada.Elements;

namespace BradaTro.CS
{
    /// <summary>
    /// Security settings: the key used for tokens, signatures and the settings file passwords,
    /// and the access control lists (full access group, managed groups, remapped users, shared
    /// mailboxes). The key itself never goes into the settings file; it comes from the registry
    /// at Init and travels to clients only through remoting and the safe store.
    /// </summary>
    [Serializable]
    public class CSSecurity
    {
        /// <summary>
        /// Key used when the registry holds none. It is fixed, so tokens and signatures made with
        /// it stay valid across restarts; the settings file is then saved without encryption.
        /// </summary>
        static readonly byte[] dummyKey = new byte[] { 0x4c, 0x41, 0x4e, 0x44, 0x45, 0x54, 0x52, 0x4f,
            0x2d, 0x44, 0x55, 0x4d, 0x4d, 0x59, 0x2d, 0x4b };

        byte[] securityKey;
        EncryptionKeyType keyType = EncryptionKeyType.Default;
        string fullAccessGroup = string.Empty;
        ManagedGroup[] accessGroups = new ManagedGroup[0];
        UserMapper[] usersMap = new UserMapper[0];
        SharedMailbox[] sharedMailboxes = new SharedMailbox[0];

        public CSSecurity()
        {
        }

        public CSSecurity(CSSecurity source)
        {
            securityKey = source.securityKey == null ? null : (byte[])source.securityKey.Clone();
            keyType = source.keyType;
            fullAccessGroup = source.fullAccessGroup;

            if (source.accessGroups != null)
            {
                accessGroups = new ManagedGroup[source.accessGroups.Length];
                for (int i = 0; i < accessGroups.Length; i++)
                    accessGroups[i] = new ManagedGroup(source.accessGroups[i]);
            }
            if (source.usersMap != null)
            {
                usersMap = new UserMapper[source.usersMap.Length];
                for (int i = 0; i < usersMap.Length; i++)
                    usersMap[i] = new UserMapper(source.usersMap[i]);
            }
            if (source.sharedMailboxes != null)
            {
                sharedMailboxes = new SharedMailbox[source.sharedMailboxes.Length];
                for (int i = 0; i < sharedMailboxes.Length; i++)
                    sharedMailboxes[i] = new SharedMailbox(source.sharedMailboxes[i]);
            }
        }

        /// <summary>
        /// Not written to the settings file.
        /// </summary>
        [XmlIgnore]
        public byte[] SecurityKey
        {
            get { return securityKey; }
            set { securityKey = value; }
        }

        /// <summary>
        /// Set by the service at Init. Setting Dummy while no key is present installs the fixed
        /// dummy key.
        /// </summary>
        [XmlIgnore]
        public EncryptionKeyType KeyType
        {
            get { return keyType; }
            set
            {
                keyType = value;
                if (value == EncryptionKeyType.Dummy && securityKey == null)
                    securityKey = (byte[])dummyKey.Clone();
            }
        }

        /// <summary>
        /// GUID of the group whose members see every mailbox; empty when none.
        /// </summary>
        public string FullAccessGroup
        {
            get { return fullAccessGroup; }
            set { fullAccessGroup = value; }
        }

        [XmlArrayItem("ManagedGroup")]
        public ManagedGroup[] AccessGroups
        {
            get { return accessGroups; }
            set { accessGroups = value; }
        }

        [XmlArrayItem("UserMapper")]
        public UserMapper[] UsersMap
        {
            get { return usersMap; }
            set { usersMap = value; }
        }

        [XmlArrayItem("SharedMailbox")]
        public SharedMailbox[] SharedMailboxes
        {
            get { return sharedMailboxes; }
            set { sharedMailboxes = value; }
        }
    }
}
