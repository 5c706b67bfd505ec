// Stand-in for the third-party TinyIoC container (TinyIoC.TinyIoCContainer): registrations by instance, factory or
// type (interface registrations singletons by default, concrete types multi-instance), resolving with the greediest
// satisfiable constructor and auto-construction of unregistered concrete classes, and BuildUp of marked fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        public sealed class RegisterOptions
        {
            private readonly Registration registration;

            internal RegisterOptions(Registration registration)
            {
                this.registration = registration;
            }

            public RegisterOptions AsSingleton()
            {
                this.registration.Singleton = true;
                return this;
            }
        }

        internal sealed class Registration
        {
            public Func<object> Create;
            public bool Singleton;
            public bool Created;
            public object Instance;

            public object Get()
            {
                if (!this.Singleton)
                {
                    return this.Create();
                }
                if (!this.Created)
                {
                    this.Instance = this.Create();
                    this.Created = true;
                }
                return this.Instance;
            }
        }

        private readonly Dictionary<(Type, string), Registration> registrations = new Dictionary<(Type, string), Registration>();
        private readonly HashSet<Type> checking = new HashSet<Type>();

        /// <summary>
        /// The attribute marking the fields that BuildUp fills (set by the container's owner).
        /// </summary>
        public Type InjectAttributeType { get; set; }

        #region Register

        public void Register<T>(T instance) where T : class
        {
            this.Register(instance, string.Empty);
        }

        public void Register<T>(T instance, string name) where T : class
        {
            this.registrations[(typeof(T), name)] = new Registration { Create = () => instance };
        }

        public void Register<T>(Func<TinyIoCContainer, T> factory) where T : class
        {
            this.registrations[(typeof(T), string.Empty)] = new Registration { Create = () => factory(this) };
        }

        public RegisterOptions Register<T>() where T : class
        {
            return this.Register<T, T>();
        }

        public RegisterOptions Register<TInterface, TImpl>() where TInterface : class where TImpl : class, TInterface
        {
            Registration registration = new Registration
            {
                Create = () => this.Construct(typeof(TImpl)),
                Singleton = typeof(TInterface).IsInterface || typeof(TInterface).IsAbstract
            };
            this.registrations[(typeof(TInterface), string.Empty)] = registration;
            return new RegisterOptions(registration);
        }

        #endregion

        #region Resolve

        public T Resolve<T>() where T : class
        {
            return (T)this.Resolve(typeof(T), string.Empty);
        }

        public T Resolve<T>(string name) where T : class
        {
            return (T)this.Resolve(typeof(T), name);
        }

        /// <summary>
        /// This stub fills instance fields (public or not, including those of base classes) that
        /// carry InjectAttributeType and are still null, and does nothing while InjectAttributeType
        /// is null. TinyIoC's BuildUp instead fills public properties with a getter and a setter,
        /// and needs no attribute.
        /// </summary>
        public void BuildUp(object input)
        {
            for (Type type = input.GetType(); type != null && this.InjectAttributeType != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(this.InjectAttributeType, false) && field.GetValue(input) == null && this.CanResolve(field.FieldType))
                    {
                        field.SetValue(input, this.Resolve(field.FieldType, string.Empty));
                    }
                }
            }
        }

        private object Resolve(Type type, string name)
        {
            Registration registration;
            if (this.registrations.TryGetValue((type, name), out registration)
                || this.registrations.TryGetValue((type, string.Empty), out registration))
            {
                return registration.Get();
            }
            return this.Construct(type);
        }

        private bool CanResolve(Type type)
        {
            return this.registrations.ContainsKey((type, string.Empty)) || this.FindConstructor(type) != null;
        }

        private object Construct(Type type)
        {
            ConstructorInfo constructor = this.FindConstructor(type);
            if (constructor == null)
            {
                // This stub throws InvalidOperationException here, where TinyIoC throws its own
                // TinyIoCResolutionException when a type cannot be resolved.
                throw new InvalidOperationException("TinyIoC: cannot resolve " + type.FullName);
            }
            object[] arguments = constructor.GetParameters().Select(p => this.Resolve(p.ParameterType, string.Empty)).ToArray();
            return constructor.Invoke(arguments);
        }

        /// <summary>
        /// The public constructor with the most parameters that can all be resolved, or null
        /// (also for interfaces, abstract classes, strings and value types, which are not constructed).
        /// </summary>
        private ConstructorInfo FindConstructor(Type type)
        {
            if (!type.IsClass || type.IsAbstract || type == typeof(string) || type.ContainsGenericParameters || !this.checking.Add(type))
            {
                return null;
            }
            try
            {
                return type.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(p => this.CanResolve(p.ParameterType)));
            }
            finally
            {
                this.checking.Remove(type);
            }
        }

        #endregion
    }
}
