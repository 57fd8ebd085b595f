/*
 * Propagation ("applies to") view models of one ACE: the base class maps the ACE's inheritance
 * flags to a PropagationModes value and its text, and writes a newly chosen mode back; the
 * subclasses hold the choices of file system, registry and WMI objects.
 */
using System.Collections.Generic;
using SetACL_Studio.ACLEditor.Models;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;
using Strings = SetACL_Studio.Resources.Strings;

namespace SetACL_Studio.ACLEditor.ViewModels
{
    /// <summary>
    /// Shows and changes where one ACE applies. Only ContainerInherit, ObjectInherit and
    /// InheritOnly select the mode; NoPropagation is kept as it is while the new mode still
    /// inherits.
    /// </summary>
    public abstract class ACEPropagationViewModel : ViewModelBase
    {
        private const Propagation ModeFlags = Propagation.ContainerInherit | Propagation.ObjectInherit | Propagation.InheritOnly;

        private readonly ACE _ace;
        private readonly List<KeyValuePair<PropagationModes, string>> _propagationChoices;

        protected ACEPropagationViewModel(ACE ace, LevelOfDetail levelOfDetail)
        {
            _ace = ace;

            _propagationChoices = new List<KeyValuePair<PropagationModes, string>>();
            foreach (KeyValuePair<PropagationModes, Propagation> mode in Modes)
            {
                _propagationChoices.Add(new KeyValuePair<PropagationModes, string>(mode.Key, ModeToText(mode.Key)));
            }
        }

        /// <summary>
        /// The modes of this object type and the inheritance flags each of them stands for.
        /// </summary>
        protected abstract IEnumerable<KeyValuePair<PropagationModes, Propagation>> Modes { get; }

        /// <summary>
        /// Flags ignored when the mode is derived, e.g. ObjectInherit on registry keys.
        /// </summary>
        protected virtual Propagation IgnoredFlags
        {
            get
            {
                return Propagation.Undefined;
            }
        }

        /// <summary>
        /// The modes to choose from: key is the mode, value its text.
        /// </summary>
        public List<KeyValuePair<PropagationModes, string>> PropagationChoices
        {
            get
            {
                return _propagationChoices;
            }
        }

        /// <summary>
        /// The ACE's mode; Undefined if its flags match none of this object type's modes. Setting
        /// another mode changes the ACE's flags and sends ACLEditor_PropagationChanged, upon which
        /// the ACE view models record the changed ACL.
        /// </summary>
        public PropagationModes PropagationMode
        {
            get
            {
                Propagation flags = _ace.PropagationFlags & ModeFlags & ~IgnoredFlags;

                foreach (KeyValuePair<PropagationModes, Propagation> mode in Modes)
                {
                    if (mode.Value == flags)
                    {
                        return mode.Key;
                    }
                }
                return PropagationModes.Undefined;
            }
            set
            {
                if ((value == PropagationMode) || (value == PropagationModes.Undefined))
                {
                    return;
                }

                foreach (KeyValuePair<PropagationModes, Propagation> mode in Modes)
                {
                    if (mode.Key != value)
                    {
                        continue;
                    }

                    // Keep NoPropagation and the ignored flags; NoPropagation means nothing
                    // without inheritance
                    Propagation kept = _ace.PropagationFlags & ~ModeFlags;
                    if ((mode.Value & (Propagation.ContainerInherit | Propagation.ObjectInherit)) == Propagation.Undefined)
                    {
                        kept = kept & ~Propagation.NoPropagation;
                    }
                    _ace.PropagationFlags = kept | mode.Value;

                    OnPropertyChanged("PropagationMode");
                    OnPropertyChanged("PropagationText");

                    App.Messenger.NotifyColleagues(MessageIds.ACLEditor_PropagationChanged);
                    return;
                }
            }
        }

        /// <summary>
        /// The text of the ACE's mode ("This folder only" ...); empty if Undefined.
        /// </summary>
        public string PropagationText
        {
            get
            {
                return ModeToText(PropagationMode);
            }
        }

        /// <summary>
        /// The Strings.ACE_AppliesTo_* text of a mode, looked up by the mode's name.
        /// </summary>
        private static string ModeToText(PropagationModes mode)
        {
            if (mode == PropagationModes.Undefined)
            {
                return "";
            }
            return Strings.ResourceManager.GetString(mode.ToString(), Strings.Culture);
        }
    }

    /// <summary>
    /// Folders: the seven combinations of folder, subfolders and files.
    /// </summary>
    public class ACEPropagationViewModelFileSystem : ACEPropagationViewModel
    {
        private static readonly KeyValuePair<PropagationModes, Propagation>[] _modes =
        {
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_File_ThisFolderOnly, Propagation.Undefined),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_File_ThisFolderSubfoldersAndFiles, Propagation.ContainerInherit | Propagation.ObjectInherit),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_File_ThisFolderAndSubfolders, Propagation.ContainerInherit),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_File_ThisFolderAndFiles, Propagation.ObjectInherit),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_File_SubfoldersAndFilesOnly, Propagation.ContainerInherit | Propagation.ObjectInherit | Propagation.InheritOnly),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_File_SubfoldersOnly, Propagation.ContainerInherit | Propagation.InheritOnly),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_File_FilesOnly, Propagation.ObjectInherit | Propagation.InheritOnly),
        };

        public ACEPropagationViewModelFileSystem(ACE ace, LevelOfDetail levelOfDetail)
            : base(ace, levelOfDetail)
        {
        }

        protected override IEnumerable<KeyValuePair<PropagationModes, Propagation>> Modes
        {
            get
            {
                return _modes;
            }
        }
    }

    /// <summary>
    /// Registry keys: this key and/or its subkeys; keys have no objects to inherit to, so
    /// ObjectInherit does not count.
    /// </summary>
    public class ACEPropagationViewModelRegistry : ACEPropagationViewModel
    {
        private static readonly KeyValuePair<PropagationModes, Propagation>[] _modes =
        {
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_Registry_ThisKeyOnly, Propagation.Undefined),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_Registry_ThisKeyAndSubkeys, Propagation.ContainerInherit),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_Registry_SubkeysOnly, Propagation.ContainerInherit | Propagation.InheritOnly),
        };

        public ACEPropagationViewModelRegistry(ACE ace, LevelOfDetail levelOfDetail)
            : base(ace, levelOfDetail)
        {
        }

        protected override IEnumerable<KeyValuePair<PropagationModes, Propagation>> Modes
        {
            get
            {
                return _modes;
            }
        }

        protected override Propagation IgnoredFlags
        {
            get
            {
                return Propagation.ObjectInherit;
            }
        }
    }

    /// <summary>
    /// WMI namespaces: this namespace and/or its subnamespaces; ObjectInherit does not count.
    /// </summary>
    public class ACEPropagationViewModelWMI : ACEPropagationViewModel
    {
        private static readonly KeyValuePair<PropagationModes, Propagation>[] _modes =
        {
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_WMI_ThisNamespaceOnly, Propagation.Undefined),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_WMI_ThisNamespaceAndSubnamespaces, Propagation.ContainerInherit),
            new KeyValuePair<PropagationModes, Propagation>(PropagationModes.ACE_AppliesTo_WMI_SubnamespacesOnly, Propagation.ContainerInherit | Propagation.InheritOnly),
        };

        public ACEPropagationViewModelWMI(ACE ace, LevelOfDetail levelOfDetail)
            : base(ace, levelOfDetail)
        {
        }

        protected override IEnumerable<KeyValuePair<PropagationModes, Propagation>> Modes
        {
            get
            {
                return _modes;
            }
        }

        protected override Propagation IgnoredFlags
        {
            get
            {
                return Propagation.ObjectInherit;
            }
        }
    }
}
