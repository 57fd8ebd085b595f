/*
 * One access control list (DACL or SACL) of a security descriptor as the editor shows it: its
 * entries, its protection from inheritance (current and as read) and whether the object has the
 * list at all.
 */
using System;
using System.Collections.Generic;

namespace SetACL_Studio.ACLEditor.Models
{
    /// <summary>
    /// The entries shown for one ACL. The SD builds a new instance whenever it builds the shown
    /// entries again; an ACL that was not read is an empty, unprotected one.
    /// </summary>
    public class ACL
    {
        private readonly List<ACE> _aces;
        private bool _isProtected;
        private readonly Action _protectionChanged;

        /// <summary>
        /// An ACL that has not been read: no entries, not protected, not null.
        /// </summary>
        public ACL()
            : this(new List<ACE>(), false, false, null)
        {
        }

        /// <summary>
        /// The entries built from those read. Protection starts unprotected (it is not carried
        /// over when the entries are built again); the SD or the caller sets it from
        /// OriginalProtectionState. protectionChanged runs whenever IsProtected changes.
        /// </summary>
        public ACL(List<ACE> aces, bool originalProtectionState, bool isNull, Action protectionChanged)
        {
            _aces = aces ?? new List<ACE>();
            OriginalProtectionState = originalProtectionState;
            IsNull = isNull;
            _protectionChanged = protectionChanged;
        }

        /// <summary>
        /// The entries shown. The editor adds and removes entries here directly.
        /// </summary>
        public List<ACE> ACEs
        {
            get
            {
                return _aces;
            }
        }

        /// <summary>
        /// Current protection from inheritance; may be changed by the user and is written by
        /// SD.StoreSD when the ACL is among the changed components.
        /// </summary>
        public bool IsProtected
        {
            get
            {
                return _isProtected;
            }
            set
            {
                if (_isProtected == value)
                {
                    return;
                }

                _isProtected = value;

                if (_protectionChanged != null)
                {
                    _protectionChanged();
                }
            }
        }

        /// <summary>
        /// Protection as read from the object.
        /// </summary>
        public bool OriginalProtectionState { get; private set; }

        /// <summary>
        /// The object has no such ACL at all (NULL DACL, no SACL).
        /// </summary>
        public bool IsNull { get; private set; }

        /// <summary>
        /// The ACL is present but holds no entries.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return !IsNull && _aces.Count == 0;
            }
        }
    }
}
