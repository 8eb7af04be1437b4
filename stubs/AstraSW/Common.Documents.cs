// Stand-in for the absent vendor framework: documents, document types and the document factories that open and save them as XML packages.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AstraSW.Common.XML;

namespace AstraSW.Common.Documents
{
    public interface IDocument
    {
        object Data { get; }
        string FilePath { get; set; }
    }

    public class DocumentType
    {
        public DocumentType(string name, string extension)
        {
            Name = name;
            Extension = extension;
        }

        public string Name { get; private set; }
        public string Extension { get; private set; }

        public override string ToString()
        {
            return Name + " (*" + Extension + ")";
        }
    }

    public class Document<T> : IDocument, ISerializable, INotifyPropertyChanged
    {
        private T _data;
        private string _filePath;

        public Document(T data)
        {
            _data = data;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Data
        {
            get { return _data; }
            set
            {
                if (ReferenceEquals(_data, value)) return;
                _data = value;
                OnPropertyChanged("Data");
            }
        }

        object IDocument.Data { get { return _data; } }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath == value) return;
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.Add(_data, "Data");
        }

        public class Activator : IObjectActivator
        {
            public virtual bool CanFillProperties { get { return true; } }

            public virtual object CreateObject(IDeserializationData data)
            {
                return new Document<T>(default(T));
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                ((Document<T>)item).Data = data.GetPropertyValue<T>("Data", default(T));
            }
        }
    }

    public abstract class DocumentFactory
    {
        private readonly Func<IDocument> _create;
        private readonly List<DocumentType> _importTypes;
        private readonly List<DocumentType> _exportTypes;

        protected DocumentFactory(Func<IDocument> create, DocumentType documentType, List<DocumentType> importTypes, List<DocumentType> exportTypes)
        {
            _create = create;
            DocumentType = documentType;
            _importTypes = importTypes ?? new List<DocumentType>();
            _exportTypes = exportTypes ?? new List<DocumentType>();
        }

        public DocumentType DocumentType { get; private set; }
        public List<DocumentType> ImportTypes { get { return _importTypes; } }

        public IEnumerable<DocumentType> OpenableTypes
        {
            get { return new[] { DocumentType }.Concat(_importTypes); }
        }

        public bool CanOpen(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            return OpenableTypes.Any(t => t != null && string.Equals(t.Extension, extension, StringComparison.OrdinalIgnoreCase));
        }

        public IDocument Create()
        {
            return DoCreate();
        }

        public IDocument Open(string filePath, ref bool readOnly)
        {
            IDocument document;
            using (var stream = new FileStream(filePath, FileMode.Open, readOnly ? FileAccess.Read : FileAccess.ReadWrite, FileShare.Read))
            {
                document = DoOpen(stream, ref readOnly);
            }
            if (document != null && string.Equals(Path.GetExtension(filePath), DocumentType.Extension, StringComparison.OrdinalIgnoreCase))
            {
                document.FilePath = filePath;
            }
            return document;
        }

        public IDocument Open(string filePath)
        {
            bool readOnly = false;
            return Open(filePath, ref readOnly);
        }

        public void Save(IDocument document, string filePath)
        {
            DoSave(document, filePath);
            document.FilePath = filePath;
        }

        protected virtual IDocument DoCreate()
        {
            return _create == null ? null : _create();
        }

        protected abstract IDocument DoOpen(Stream stream, ref bool readOnly);

        protected abstract void DoSave(IDocument document, string filePath);
    }

    // Documents are stored as a zip package holding one XML part written through Writer and read through Reader.
    public class XMLOpcDocumentFactory : DocumentFactory
    {
        public const string PartName = "Document.xml";

        private readonly XmlDataReader _reader = new XmlDataReader();
        private readonly XmlDataWriter _writer = new XmlDataWriter();

        public XMLOpcDocumentFactory(Func<IDocument> create, DocumentType documentType, List<DocumentType> importTypes, List<DocumentType> exportTypes)
            : base(create, documentType, importTypes, exportTypes)
        {
        }

        public IReader Reader { get { return _reader; } }
        public IWriter Writer { get { return _writer; } }

        protected override IDocument DoOpen(Stream stream, ref bool readOnly)
        {
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                var entry = archive.GetEntry(PartName);
                if (entry == null) throw new InvalidDataException("The package holds no " + PartName + " part.");
                using (var part = entry.Open())
                {
                    return _reader.Read(part).OfType<IDocument>().FirstOrDefault();
                }
            }
        }

        protected override void DoSave(IDocument document, string filePath)
        {
            var temporary = filePath + ".tmp";
            using (var stream = new FileStream(temporary, FileMode.Create, FileAccess.Write))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
            using (var part = archive.CreateEntry(PartName).Open())
            {
                _writer.Write(part, new object[] { document });
            }
            File.Move(temporary, filePath, true);
        }
    }
}
