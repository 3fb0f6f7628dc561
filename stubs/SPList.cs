// Stand-in for SharePoint: lists, views, items, fields and content types, held in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public class SPList
    {
        public SPList(string title)
        {
            Title = title;
            Fields = new SPFieldCollection();
            Views = new SPViewCollection();
            Items = new SPListItemCollection();
        }

        public string Title { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPViewCollection Views { get; private set; }
        public SPListItemCollection Items { get; private set; }

        /// <summary>Every item of the list: a view's filter and order are not held by the stand-in.</summary>
        public SPListItemCollection GetItems(SPView view)
        {
            return Items;
        }
    }

    public class SPListItemCollection : List<SPListItem>
    {
    }

    public class SPListCollection : List<SPList>
    {
        public SPList this[string title]
        {
            get
            {
                SPList list = Find(l => l.Title == title);
                if (list == null) throw new ArgumentException("List '" + title + "' does not exist.");
                return list;
            }
        }
    }

    public class SPView
    {
        public SPView(string title)
        {
            Title = title;
            ViewFields = new SPViewFieldCollection();
        }

        public string Title { get; private set; }
        public SPViewFieldCollection ViewFields { get; private set; }
    }

    public class SPViewCollection : List<SPView>
    {
        public SPView this[string title]
        {
            get
            {
                SPView view = Find(v => v.Title == title);
                if (view == null) throw new ArgumentException("View '" + title + "' does not exist.");
                return view;
            }
        }
    }

    /// <summary>The internal names of a view's columns, in their order.</summary>
    public class SPViewFieldCollection : List<string>
    {
        public StringCollection ToStringCollection()
        {
            StringCollection names = new StringCollection();
            names.AddRange(ToArray());
            return names;
        }
    }

    public class SPListItem
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public SPListItem(SPFieldCollection fields)
        {
            Fields = fields;
        }

        public SPFieldCollection Fields { get; private set; }
        public SPContentType ContentType { get; set; }

        /// <summary>The value of a field named by internal name or title; ArgumentException when there is none.</summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                return values.TryGetValue(Fields[fieldName].InternalName, out value) ? value : null;
            }
            set { values[Fields[fieldName].InternalName] = value; }
        }
    }

    public class SPField
    {
        public SPField(SPFieldCollection fields, string fieldName)
        {
            InternalName = Title = fieldName;
            Group = string.Empty;
        }

        /// <summary>
        /// typeName is ignored here and displayName becomes the internal name. In SharePoint, this
        /// constructor creates a field of the named type.
        /// </summary>
        public SPField(SPFieldCollection fields, string typeName, string displayName) : this(fields, displayName)
        {
        }

        public string InternalName { get; private set; }
        public string Title { get; set; }
        public string Group { get; set; }
        public string DefaultValue { get; set; }

        public virtual BaseFieldControl FieldRenderingControl
        {
            get { return null; }
        }
    }

    public class SPFieldMultiLineText : SPField
    {
        public SPFieldMultiLineText(SPFieldCollection fields, string fieldName) : base(fields, fieldName)
        {
        }

        public SPFieldMultiLineText(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }
    }

    public class SPFieldCollection : List<SPField>
    {
        /// <summary>The field with this internal name or title; ArgumentException when there is none.</summary>
        public SPField this[string name]
        {
            get
            {
                SPField field = Find(name);
                if (field == null) throw new ArgumentException("Value does not fall within the expected range.", name);
                return field;
            }
        }

        public bool ContainsField(string name)
        {
            return Find(name) != null;
        }

        internal SPField Find(string name)
        {
            return Find(f => f.InternalName == name) ?? Find(f => f.Title == name);
        }
    }

    public class SPContentType
    {
        public SPContentType(string name, SPContentType parent)
        {
            Name = name;
            Parent = parent;
            Fields = new SPFieldCollection();
        }

        public string Name { get; private set; }
        public SPContentType Parent { get; private set; }
        public SPFieldCollection Fields { get; private set; }
    }

    public class SPContentTypeCollection : List<SPContentType>
    {
        /// <summary>The content type with this name, or null.</summary>
        public SPContentType this[string name]
        {
            get { return Find(c => c.Name == name); }
        }
    }
}
