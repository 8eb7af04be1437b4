// Stand-in for the absent vendor framework: subjects (companies, persons), addresses and contacts, and a gzip-compressed XML data source.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;

namespace AstraSW.Data
{
    public interface IContact
    {
    }

    internal static class CloneHelper
    {
        public static T CloneOf<T>(T value) where T : class
        {
            return value is ICloneable cloneable ? (T)cloneable.Clone() : value;
        }
    }

    public abstract class StringContact : DynamicProperties, IContact
    {
        public static readonly IProperty ValueProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<StringContact>("Value");

        private string _value;

        public new string Value
        {
            get { return _value; }
            set { SetValue("Value", _value != value, value, _value, () => _value = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return base.AvailableProperties.Concat(new[] { ValueProperty }); }
        }

        public override string ToString()
        {
            return _value ?? string.Empty;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(_value, "Value");
        }

        public new abstract class Activator : DynamicProperties.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                ((StringContact)item)._value = data.GetPropertyValue<string>("Value", null);
            }
        }
    }

    public class Email : StringContact
    {
        public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Email();
            }
        }
    }

    public class PhoneNumber : StringContact
    {
        public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new PhoneNumber();
            }
        }
    }

    public class WebSite : StringContact
    {
        public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new WebSite();
            }
        }
    }

    public class VATRegistrationNumber : StringContact
    {
        public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new VATRegistrationNumber();
            }
        }
    }

    public class CompanyRegistrationNumber : StringContact
    {
        public new class Activator : StringContact.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new CompanyRegistrationNumber();
            }
        }
    }

    public class Address : DynamicProperties, IContact
    {
        public static readonly IProperty StreetProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Address>("Street");
        public static readonly IProperty CityProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Address>("City");
        public static readonly IProperty ZipCodeProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Address>("ZipCode");

        private IMultiCulture<string> _street;
        private IMultiCulture<string> _city;
        private string _zipCode;

        public IMultiCulture<string> Street
        {
            get { return _street; }
            set { SetValue("Street", !ReferenceEquals(_street, value), value, _street, () => _street = value, true); }
        }

        public IMultiCulture<string> City
        {
            get { return _city; }
            set { SetValue("City", !ReferenceEquals(_city, value), value, _city, () => _city = value, true); }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set { SetValue("ZipCode", _zipCode != value, value, _zipCode, () => _zipCode = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return base.AvailableProperties.Concat(new[] { StreetProperty, CityProperty, ZipCodeProperty }); }
        }

        public override string ToString()
        {
            var parts = new[] { _street == null ? null : _street.ToString(), _zipCode, _city == null ? null : _city.ToString() };
            return string.Join(", ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        protected override object DoClone()
        {
            var clone = (Address)base.DoClone();
            clone._street = CloneHelper.CloneOf(_street);
            clone._city = CloneHelper.CloneOf(_city);
            return clone;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_street, "Street");
            data.Add(_city, "City");
            data.AddReferenceType(_zipCode, "ZipCode");
        }

        public new class Activator : DynamicProperties.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Address();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var address = (Address)item;
                address._street = data.GetPropertyValue<IMultiCulture<string>>("Street", null);
                address._city = data.GetPropertyValue<IMultiCulture<string>>("City", null);
                address._zipCode = data.GetPropertyValue<string>("ZipCode", null);
            }
        }
    }

    // A subject keeps its address and contacts in Contacts; the typed properties read and replace the first contact of their kind.
    public abstract class Subject : DynamicProperties
    {
        public static readonly IProperty NameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Subject>("Name");
        public static readonly IProperty AddressProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Subject>("Address");
        public static readonly IProperty PhoneNumberProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Subject>("PhoneNumber");
        public static readonly IProperty EmailProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Subject>("Email");
        public static readonly IProperty WebSiteProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Subject>("WebSite");
        public static readonly IProperty VATRegistrationNumberProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Subject>("VATRegistrationNumber");
        public static readonly IProperty CompanyRegistrationNumberProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Subject>("CompanyRegistrationNumber");

        private IMultiCulture<string> _name;
        private ObservableCollection<IContact> _contacts;

        protected Subject()
        {
            CreateContacts();
        }

        public IMultiCulture<string> Name
        {
            get { return _name; }
            set { SetValue("Name", !ReferenceEquals(_name, value), value, _name, () => _name = value, true); }
        }

        public IList<IContact> Contacts { get { return _contacts; } }

        public Address Address { get { return GetContact<Address>(); } set { SetContact("Address", value); } }
        public PhoneNumber PhoneNumber { get { return GetContact<PhoneNumber>(); } set { SetContact("PhoneNumber", value); } }
        public Email Email { get { return GetContact<Email>(); } set { SetContact("Email", value); } }
        public WebSite WebSite { get { return GetContact<WebSite>(); } set { SetContact("WebSite", value); } }
        public VATRegistrationNumber VATRegistrationNumber { get { return GetContact<VATRegistrationNumber>(); } set { SetContact("VATRegistrationNumber", value); } }
        public CompanyRegistrationNumber CompanyRegistrationNumber { get { return GetContact<CompanyRegistrationNumber>(); } set { SetContact("CompanyRegistrationNumber", value); } }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                return base.AvailableProperties.Concat(new[] { NameProperty, AddressProperty, PhoneNumberProperty, EmailProperty, WebSiteProperty, VATRegistrationNumberProperty, CompanyRegistrationNumberProperty });
            }
        }

        private T GetContact<T>() where T : class, IContact
        {
            return _contacts.OfType<T>().FirstOrDefault();
        }

        private void SetContact<T>(string propertyName, T value) where T : class, IContact
        {
            var old = GetContact<T>();
            SetValue(propertyName, !ReferenceEquals(old, value), value, old, () =>
            {
                int index = old == null ? -1 : _contacts.IndexOf(old);
                if (index >= 0 && value != null) _contacts[index] = value;
                else if (index >= 0) _contacts.RemoveAt(index);
                else if (value != null) _contacts.Add(value);
            }, true);
        }

        private void CreateContacts()
        {
            _contacts = new ObservableCollection<IContact>();
            _contacts.CollectionChanged += (s, e) => OnPropertyChanged("Contacts");
        }

        public override string ToString()
        {
            return _name == null ? base.ToString() : _name.ToString();
        }

        protected override object DoClone()
        {
            var clone = (Subject)base.DoClone();
            clone._name = CloneHelper.CloneOf(_name);
            clone.CreateContacts();
            foreach (var contact in _contacts)
            {
                clone._contacts.Add(CloneHelper.CloneOf(contact));
            }
            return clone;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_name, "Name");
            data.AddArray(_contacts.ToArray(), "Contacts");
        }

        public new abstract class Activator : DynamicProperties.Activator
        {
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var subject = (Subject)item;
                subject._name = data.GetPropertyValue<IMultiCulture<string>>("Name", null);
                subject._contacts.Clear();
                foreach (var contact in data.GetPropertyValue<IEnumerable<IContact>>("Contacts", null) ?? new IContact[0])
                {
                    if (contact != null) subject._contacts.Add(contact);
                }
            }
        }
    }

    public class Person : Subject
    {
        public static readonly IProperty GivenNameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Person>("GivenName");
        public static readonly IProperty FamilyNameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Person>("FamilyName");

        private string _givenName;
        private string _familyName;

        public string GivenName
        {
            get { return _givenName; }
            set { SetValue("GivenName", _givenName != value, value, _givenName, () => _givenName = value); }
        }

        public string FamilyName
        {
            get { return _familyName; }
            set { SetValue("FamilyName", _familyName != value, value, _familyName, () => _familyName = value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return new[] { GivenNameProperty, FamilyNameProperty }.Concat(base.AvailableProperties.Where(p => p != NameProperty)); }
        }

        public override string ToString()
        {
            var name = string.Join(" ", new[] { _givenName, _familyName }.Where(p => !string.IsNullOrEmpty(p)));
            return name.Length > 0 ? name : base.ToString();
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(_givenName, "GivenName");
            data.AddReferenceType(_familyName, "FamilyName");
        }

        public new class Activator : Subject.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Person();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var person = (Person)item;
                person._givenName = data.GetPropertyValue<string>("GivenName", null);
                person._familyName = data.GetPropertyValue<string>("FamilyName", null);
            }
        }
    }

    public class Company : Subject
    {
        public static readonly IProperty ContactPersonProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Company>("ContactPerson");

        private Person _contactPerson;

        public Person ContactPerson
        {
            get { return _contactPerson; }
            set { SetValue("ContactPerson", !ReferenceEquals(_contactPerson, value), value, _contactPerson, () => _contactPerson = value, true); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get { return base.AvailableProperties.Concat(new[] { ContactPersonProperty }); }
        }

        protected override object DoClone()
        {
            var clone = (Company)base.DoClone();
            clone._contactPerson = CloneHelper.CloneOf(_contactPerson);
            return clone;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(_contactPerson, "ContactPerson");
        }

        public new class Activator : Subject.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Company();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                ((Company)item)._contactPerson = data.GetPropertyValue<Person>("ContactPerson", null);
            }
        }
    }

    // Objects stored in one gzip-compressed XML file; an uncompressed XML file is read as well.
    public class CompressedXmlDataSource : IDisposable
    {
        private readonly XmlDataReader _reader = new XmlDataReader();
        private readonly XmlDataWriter _writer = new XmlDataWriter();
        private List<object> _items;

        public CompressedXmlDataSource(Guid id, bool readOnly)
        {
            Id = id;
            IsReadOnly = readOnly;
        }

        public Guid Id { get; private set; }
        public bool IsReadOnly { get; private set; }
        public string FileName { get; set; }
        public IReader Reader { get { return _reader; } }
        public IWriter Writer { get { return _writer; } }

        public IEnumerable<T> Query<T>()
        {
            return Items.OfType<T>().ToArray();
        }

        public void Store(object item)
        {
            if (IsReadOnly) throw new InvalidOperationException("The data source is read-only.");
            Items.Add(item);
            Save();
        }

        public void RemoveAll()
        {
            if (IsReadOnly) throw new InvalidOperationException("The data source is read-only.");
            _items = new List<object>();
            Save();
        }

        private List<object> Items
        {
            get
            {
                if (_items == null) _items = Load();
                return _items;
            }
        }

        private List<object> Load()
        {
            if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName)) return new List<object>();
            var bytes = File.ReadAllBytes(FileName);
            bool compressed = bytes.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b;
            using (Stream raw = new MemoryStream(bytes))
            using (Stream stream = compressed ? new GZipStream(raw, CompressionMode.Decompress) : raw)
            {
                return _reader.Read(stream).ToList();
            }
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(FileName)) return;
            using (var file = new FileStream(FileName, FileMode.Create, FileAccess.Write))
            using (var stream = new GZipStream(file, CompressionLevel.Optimal))
            {
                _writer.Write(stream, _items);
            }
        }

        public void Dispose()
        {
            _items = null;
        }
    }

    public static class Helper
    {
        public static void AddXMLActivators(IReader reader)
        {
            reader.Activators[typeof(Company).ToString()] = new Company.Activator();
            reader.Activators[typeof(Person).ToString()] = new Person.Activator();
            reader.Activators[typeof(Address).ToString()] = new Address.Activator();
            reader.Activators[typeof(Email).ToString()] = new Email.Activator();
            reader.Activators[typeof(PhoneNumber).ToString()] = new PhoneNumber.Activator();
            reader.Activators[typeof(WebSite).ToString()] = new WebSite.Activator();
            reader.Activators[typeof(VATRegistrationNumber).ToString()] = new VATRegistrationNumber.Activator();
            reader.Activators[typeof(CompanyRegistrationNumber).ToString()] = new CompanyRegistrationNumber.Activator();
            reader.AddArrayActivator<IContact>();
            reader.AddListActivator<IContact>();
        }
    }
}
