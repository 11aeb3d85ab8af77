// Stand-in for Zenject and ModestTree (not served): the smallest container that the composition root calls.
// Contracts are bound to one instance per concrete type (or a given one), optionally by id; injecting fills
// [Inject] fields, then calls [Inject] methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute
    {
        public object Id { get; set; }
    }

    public sealed class DiContainer
    {
        private readonly Dictionary<Type, object> singles = new Dictionary<Type, object>();
        internal readonly List<BindStatement> statements = new List<BindStatement>();

        public DiContainer() => Bind<DiContainer>().FromInstance(this);

        public BindStatement Bind<TContract>() => Bind(typeof(TContract));

        public BindStatement Bind(params Type[] contracts)
        {
            var statement = new BindStatement(this, contracts);
            statements.Add(statement);
            return statement;
        }

        private BindStatement Find(Type contract, object id) => statements.LastOrDefault(s => s.Contracts.Contains(contract) && Equals(s.Id, id));

        public T Resolve<T>(object id = null) => (T)Resolve(typeof(T), id);

        public object Resolve(Type contract, object id = null)
        {
            var statement = Find(contract, id);
            if (statement == null)
                throw new InvalidOperationException($"Unable to resolve {contract.Name}{(id == null ? "" : " with id " + id)}");
            if (statement.Instance != null) return statement.Instance;
            if (singles.TryGetValue(statement.Concrete, out var single)) return single;
            var created = Activator.CreateInstance(statement.Concrete);
            singles[statement.Concrete] = created;
            Inject(created);
            return created;
        }

        /// <summary>Creates what was bound NonLazy, as a scene context does once all installers ran.</summary>
        public void ResolveRoots()
        {
            foreach (var s in statements.Where(s => s.IsNonLazy)) Resolve(s.Contracts[0], s.Id);
        }

        public void Inject(object target)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var types = new List<Type>();
            for (var t = target.GetType(); t != null; t = t.BaseType) types.Insert(0, t);
            foreach (var t in types)
            {
                foreach (var f in t.GetFields(flags))
                    if (f.GetCustomAttribute<InjectAttribute>() is InjectAttribute a) f.SetValue(target, Get(f.FieldType, a));
            }
            // In this stub [Inject] methods are invoked with no arguments, so one that declares
            // parameters fails. Zenject fills each parameter from the container.
            foreach (var t in types)
                foreach (var m in t.GetMethods(flags).Where(m => m.GetCustomAttribute<InjectAttribute>() != null))
                    m.Invoke(target, null);
        }

        private object Get(Type type, InjectAttribute attribute) => Resolve(type, attribute.Id);
    }

    public sealed class BindStatement
    {
        internal readonly Type[] Contracts;
        internal object Id;
        internal Type Concrete;
        internal object Instance;
        internal bool IsNonLazy;

        internal BindStatement(DiContainer container, Type[] contracts)
        {
            Contracts = contracts;
            Concrete = contracts[0];
        }

        public BindStatement WithId(object id)
        {
            Id = id;
            return this;
        }

        public BindStatement To<TConcrete>()
        {
            Concrete = typeof(TConcrete);
            return this;
        }

        public BindStatement FromInstance(object instance)
        {
            Instance = instance;
            return this;
        }

        /// <summary>
        /// AsSingle changes nothing in this stub, since every created concrete type is kept as one
        /// instance anyway. In Zenject it sets the binding's scope.
        /// </summary>
        public BindStatement AsSingle() => this;

        public BindStatement NonLazy()
        {
            IsNonLazy = true;
            return this;
        }
    }

    public abstract class InstallerBase
    {
        protected DiContainer Container { get; private set; }
        public abstract void InstallBindings();
        internal void Use(DiContainer container) => Container = container;
    }

    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>, new()
    {
        public static void Install(DiContainer container)
        {
            var installer = new TDerived();
            installer.Use(container);
            installer.InstallBindings();
        }
    }
}

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable) => !enumerable.Any();
    }
}
