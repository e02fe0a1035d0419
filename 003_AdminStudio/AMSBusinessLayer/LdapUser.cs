/*
 * Holds the values read for one directory user, including its groups and the live directory entry.
 */
using System.Collections.Generic;
using System.DirectoryServices;

namespace AMSBusinessLayer
{
    public class LdapUser
    {
        public LdapUser()
        {
            // TokenGroups starts as an empty list, so callers can add to it without a null check.
            TokenGroups = new List<string>();
        }

        public string SamAccountName { get; set; }
        public string DistinguishedName { get; set; }
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public string AdsPath { get; set; }
        public List<string> TokenGroups { get; set; }
        public DirectoryEntry DirectoryEntry { get; set; }
    }
}
