namespace ExchangeEnumeratorProgram
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Object class of Active Directory
    /// </summary>
    public class ObjectClass
    {
        /// <summary>
        /// Distinguished name, case *:-(
        /// </summary>
        private string m_DistinguishedName;

        /// <summary>
        /// Distinguished name first part, case *:-(
        /// </summary>
        private string m_DistinguishedNameFirstPart;

        /// <summary>
        /// Object name, case *:-(
        /// </summary>
        private string m_Name;

        /// <summary>
        /// Mail, case *:-(
        /// </summary>
        private string m_Mail;

        /// <summary>
        /// SAMAccountName, case *:-(
        /// </summary>
        private string m_SamAccountName;

        /// <summary>
        /// Object category, case *:-(
        /// </summary>
        private string m_ObjectCategory;

        /// <summary>
        /// Type of object...
        /// </summary>
        private TElementType m_ElementType;

        /// <summary>
        /// Creation date
        /// </summary>
        private DateTime m_WhenCreated;

        /// <summary>
        /// Change date
        /// </summary>
        private DateTime m_WhenChanged;

        /// <summary>
        /// SID, case *:-(
        /// </summary>
        private string m_Sid;

        /// <summary>
        /// Gets or sets Distinguished Name
        /// </summary>
        public string DistinguishedName
        {
            get
            {
                return this.m_DistinguishedName;
            }

            set
            {
                this.m_DistinguishedName = value;
                this.m_DistinguishedNameFirstPart = null;
                this.m_ElementType = TElementType.None;
            }
        }

        /// <summary>
        /// Gets first part of distinguished name
        /// </summary>
        public string DistinguishedNameFirstPart
        {
            get
            {
                if (this.m_DistinguishedNameFirstPart == null)
                {
                    // The first part is computed once per distinguished name and cached; a null
                    // distinguished name throws here.
                    // Only a comma after an even number of backslashes separates parts; an escaped
                    // comma such as "CN=Smith\, John" stays in the name.
                    string[] parts = Regex.Split(this.m_DistinguishedName, @"(?<=(?<!\\)(?:\\\\)*),");
                    if (parts.Length != 0)
                    {
                        this.m_DistinguishedNameFirstPart = parts[0];
                    }
                }

                return this.m_DistinguishedNameFirstPart;
            }
        }

        /// <summary>
        /// Gets or sets Name
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_Name;
            }

            set
            {
                this.m_Name = value;
            }
        }

        /// <summary>
        /// Gets or sets Mail
        /// </summary>
        public string Mail
        {
            get
            {
                return this.m_Mail;
            }

            set
            {
                this.m_Mail = value;
            }
        }

        /// <summary>
        /// Gets or sets Object Category
        /// </summary>
        public string ObjectCategory
        {
            get
            {
                return this.m_ObjectCategory;
            }

            set
            {
                this.m_ObjectCategory = value;
            }
        }

        /// <summary>
        /// Gets object category first part
        /// </summary>
        private string ObjectCategoryFirstPart
        {
            get
            {
                string result = null;

                if (this.m_ObjectCategory != null)
                {
                    string[] xParts = this.m_ObjectCategory.Split(',');

                    if (xParts.Length != 0)
                    {
                        // For example "CN=Person,CN=Schema,..." gives "Person".
                        var subParts = xParts[0].Split('=');
                        if (subParts.Length > 1)
                        {
                            result = subParts[1];
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets object element type by DistinguishedName and Object category 
        /// </summary>
        public TElementType ElementType
        {
            get
            {
                // The type is computed on first read and cached; None is not cached, so it is
                // tried again on each read.
                if (this.m_ElementType == TElementType.None)
                {
                    if (this.m_DistinguishedName != null)
                    {
                        string[] parts = this.m_DistinguishedName.Split(',');
                        if (parts.Length != 0)
                        {
                            string[] distinguishedNameParts = parts[0].Split('=');
                            if (distinguishedNameParts != null && distinguishedNameParts.Length > 0)
                            {
                                var objectType = distinguishedNameParts[0];
                                // The match on the attribute name is case-sensitive, so "dc=" or
                                // "ou=" fall to the default branch.
                                switch (objectType)
                                {
                                    case "DC":
                                        this.m_ElementType = TElementType.Domain;
                                        break;
                                    case "OU":
                                        this.m_ElementType = TElementType.OrganizationalUnit;
                                        break;
                                    case "CN":
                                        // A CN entry whose category is not Person stays None.
                                        if (this.ObjectCategoryFirstPart != null)
                                        {
                                            switch (this.ObjectCategoryFirstPart)
                                            {
                                                // Object category Person means, this is also a user
                                                case "Person":
                                                    this.m_ElementType = TElementType.User;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }

                                        break;
                                    default:
                                        this.m_ElementType = TElementType.None;
                                        break;
                                }
                            }
                        }
                    }
                }

                return this.m_ElementType;
            }
        }

        /// <summary>
        /// Gets or sets SAMAccountName
        /// </summary>
        public string SamAccountName
        {
            get
            {
                // if SamAccountName is not filled (e.g. when logged in using user with insufficient rights)...
                if (this.m_SamAccountName == null && this.m_Mail != null)
                {
                    // get SamAccountName by query
                    this.m_SamAccountName = AdLib.GetValueByMailbox(this.m_Mail, "sAMAccountName");
                }
                
                // After a failed lookup the field holds an empty string, so the query is not
                // repeated.
                return this.m_SamAccountName;
            }

            set
            {
                this.m_SamAccountName = value;
            }
        }

        /// <summary>
        /// Gets or sets WhenCreated
        /// </summary>
        public DateTime WhenCreated
        {
            get
            {
                return this.m_WhenCreated;
            }

            set
            {
                this.m_WhenCreated = value;
            }
        }

        /// <summary>
        /// Gets or sets WhenChanged
        /// </summary>
        public DateTime WhenChanged
        {
            get
            {
                return this.m_WhenChanged;
            }

            set
            {
                this.m_WhenChanged = value;
            }
        }

        /// <summary>
        /// Gets or sets Sid
        /// </summary>
        public string Sid
        {
            get
            {
                return this.m_Sid;
            }

            set
            {
                this.m_Sid = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectClass"/> class.
        /// </summary>
        /// <param name="pDistinguishedName">Distinguishedname to set</param>
        /// <param name="pName">Name to set</param>
        public ObjectClass(string pDistinguishedName, string pName)
            : this()
        {
            this.DistinguishedName = pDistinguishedName;
            this.m_Name = pName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectClass"/> class.
        /// </summary>
        public ObjectClass()
        {
        }

        /// <summary>
        /// Converts DistinguishedName to Domain
        /// </summary>
        /// <param name="pDistinguishedName">Distinguished name</param>
        /// <returns>Domain</returns>
        public static string DistinguishedNameToDomain(string pDistinguishedName)
        {
            // Only "DC=" parts are handled; for example "DC=corp,DC=example" gives "corp.example".
            return pDistinguishedName.Replace(",DC=", ".").Replace("DC=", string.Empty);
        }
    }
}
