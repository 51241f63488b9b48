/*
 * Defines the base of a tree of configuration sections that load from and save to XML, plus the
 * exception the sections throw. Each section keeps a parent link and a list of child sections.
 * Load and Save find or create the section's own OptionsSection element, then recurse into the
 * children with that element, so the XML nests the same way as the tree. Change notices bubble up
 * the parent chain, and Equals and CopyTo walk the child lists pairwise in order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;

namespace ZentaTor.BriraTia.Conf
{
    public class ConfigException : Exception
    {
        public ConfigException(string message) : base(message) {}
    }

    public abstract class ConfigSectionBase
    {
        private ConfigSectionBase _Parent;
        protected ConfigSectionBase(ConfigSectionBase parent)
        {
            _Parent = parent;
        }

        public abstract string ReadableName
        {
            get;
        }

        public abstract string HelpMessage
        {
            get;
        }

        /// <summary>
        /// Forwards the notice to the parent, so a change anywhere reaches the top of the tree;
        /// with no parent the call stops here unless a subclass overrides it.
        /// </summary>
        protected virtual void FireModifiedEvent(ConfigSectionBase section)
        {
            if (_Parent != null)
            {
                _Parent.FireModifiedEvent(section);
            }
        }

        List<ConfigSectionBase> _Sections = new List<ConfigSectionBase>();

        protected List<ConfigSectionBase> InnerSectionList
        {
            get { return _Sections; }
        }

        /// <summary>
        /// Returns the first direct child named OptionsSection whose Type attribute equals this
        /// object's runtime class name, e.g. Type="VersionSection". If there is none, it creates,
        /// appends and returns an empty one, so even a Load adds an element to the document. Each
        /// OptionsSection child met before a match must carry a Type attribute.
        /// </summary>
        protected virtual XmlElement GetElement(XmlElement xml_element)
        {
            foreach (XmlNode child in xml_element.ChildNodes)
            {
                XmlElement child_element = child as XmlElement;
                if (child_element != null)
                {
                    if (child_element.Name == "OptionsSection")
                    {
                        XmlAttribute attribute = child_element.Attributes["Type"];
                        if (this.GetType().Name == attribute.Value)
                        {
                            return child_element;
                        }
                    }
                }
            }
            XmlElement opts_element = xml_element.OwnerDocument.CreateElement("OptionsSection");
            XmlAttribute opts_attr = xml_element.OwnerDocument.CreateAttribute("Type");
            opts_attr.Value = this.GetType().Name;
            opts_element.Attributes.Append(opts_attr);

            xml_element.AppendChild(opts_element);
            return opts_element;
        }

        /// <summary>
        /// Children receive the element passed in; subclasses pass their own OptionsSection, so
        /// child elements nest inside it. Load below walks the same list in the same order.
        /// </summary>
        protected virtual void Save(XmlElement xml_element)
        {
            foreach (ConfigSectionBase section in _Sections)
            {
                section.Save(xml_element);
            }
        }

        protected virtual void Load(XmlElement xml_element)
        {
            foreach (ConfigSectionBase section in _Sections)
            {
                section.Load(xml_element);
            }
        }

        /// <summary>
        /// Equal only when the other object has the same runtime type and the same number of
        /// children, and each child is equal to the one at the same index; subclasses add their own
        /// fields on top.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            ConfigSectionBase obj2 = obj as ConfigSectionBase;
            if (obj2._Sections.Count != this._Sections.Count)
            {
                return false;
            }
            for (int index = 0; index < _Sections.Count; index++)
            {
                if (!_Sections[index].Equals(obj2._Sections[index]))
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void CopyTo(ConfigSectionBase section)
        {
            if (section == null)
            {
                throw new ConfigException("The passed in the ConfigSectionBase::CopyTo( ConfigSectionBase ) reference is null.");
            }
            if (section.GetType() != this.GetType())
            {
                throw new ConfigException("The passed in the ConfigSectionBase::CopyTo( ConfigSectionBase ) object is of the wrong type.\nThe current section type is: " + 
                    this.GetType().Name + "\nWhile the passed in section type is: " + section.GetType().Name);
            }
            // Copies child sections by index, so the target must hold at least as many children as
            // this section, in the same order.
            for (int index = 0; index < _Sections.Count; index++)
            {
                _Sections[index].CopyTo(section._Sections[index]);
            }
        }

        /// <summary>
        /// Read-only wrapper over the live list: callers cannot add or remove entries, but they do
        /// see later changes.
        /// </summary>
        public IList<ConfigSectionBase> Sections
        {
            get { return _Sections.AsReadOnly(); }
        }

        public ConfigSectionBase[] GetSectionByType(Type type)
        {
            // Only types whose direct base is ConfigSectionBase are searched; a deeper subclass or
            // any other type yields an empty array.
            if (type.BaseType != typeof(ConfigSectionBase))
            {
                return (new ConfigSectionBase[0]);
            }
            List<ConfigSectionBase> retVal = new List<ConfigSectionBase>();
            // Depth-first: a matching child is added before any matches found below it, e.g. child
            // A (match) with grandchild B (match), then child C (match), gives [A, B, C].
            foreach (ConfigSectionBase section in _Sections)
            {
                if (section.GetType() == type)
                {
                    retVal.Add(section);
                }
                ConfigSectionBase[] subSections = section.GetSectionByType(type);
                retVal.AddRange(subSections);
            }
            return retVal.ToArray();
        }
    }
}
