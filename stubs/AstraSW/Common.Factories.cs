// Stand-in for the absent vendor framework: object factories and the provider that lists them by the type they produce.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AstraSW.Common.Factories
{
    public interface IFactory
    {
        string Name { get; }
        string Description { get; }
        Type ProductType { get; }
        object CreateObject();
    }

    public interface IFactory<out T> : IFactory
    {
        new T CreateObject();
    }

    public abstract class Factory<T> : NotifyPropertyChange, IFactory<T>
    {
        private string _name;
        private string _description;

        protected Factory(string name, string description = null)
        {
            _name = name;
            _description = description;
        }

        public string Name
        {
            get { return _name; }
            set { SetValue("Name", _name != value, value, _name, () => _name = value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetValue("Description", _description != value, value, _description, () => _description = value); }
        }

        public virtual Type ProductType { get { return typeof(T); } }

        public abstract T CreateObject();

        object IFactory.CreateObject()
        {
            return CreateObject();
        }

        public override string ToString()
        {
            return _name ?? base.ToString();
        }
    }

    public class DefaultFactory<T> : Factory<T> where T : new()
    {
        public DefaultFactory(string name, string description = null)
            : base(name, description)
        {
        }

        public override T CreateObject()
        {
            return new T();
        }
    }

    public class FactoryProvider
    {
        public static readonly FactoryProvider Instance = new FactoryProvider();

        private readonly ObservableCollection<IFactory> _factories = new ObservableCollection<IFactory>();

        public ObservableCollection<IFactory> Factories { get { return _factories; } }

        public IEnumerable<IFactory> FactoriesFor(Type type)
        {
            return _factories.Where(f => type.IsAssignableFrom(f.ProductType)).ToArray();
        }

        public void Register(IFactory factory)
        {
            if (!_factories.Contains(factory)) _factories.Add(factory);
        }
    }

    public static class Helper
    {
        public static void Register<T>(IFactory<T> factory)
        {
            FactoryProvider.Instance.Register(factory);
        }
    }
}
