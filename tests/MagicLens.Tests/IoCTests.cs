/*
 * Checks IoCContainer's singleton registrations, BuildUp injection of [Inject] fields across a
 * class hierarchy, and how an unregistered concrete class is resolved by constructor.
 */
using Lorsavo.MagicLens.Core.IoC;
using Xunit;

namespace MagicLens.Tests
{
    public class IoCTests
    {
        public interface IClock
        {
        }

        public class Clock : IClock
        {
        }

        public class Counter
        {
            /// <summary>
            /// A static counter of constructor calls, set back to 0 after registration so it counts
            /// only instances made later.
            /// </summary>
            public static int Made;

            public Counter()
            {
                Made++;
            }
        }

        public class Service
        {
            public readonly IClock Clock;

            public Service()
            {
            }

            public Service(IClock clock)
            {
                this.Clock = clock;
            }
        }

        private class Base
        {
            /// <summary>
            /// The private field on a base class checks that BuildUp reaches injected fields
            /// declared above the object's own type.
            /// </summary>
            [Inject]
            private IClock clock;

            public IClock BaseClock
            {
                get { return this.clock; }
            }
        }

        private class Derived : Base
        {
            [Inject]
            protected Counter counter;

            /// <summary>
            /// This field has no [Inject], so it must stay null after BuildUp.
            /// </summary>
            protected Service notInjected;

            public Counter Counter
            {
                get { return this.counter; }
            }

            public Service NotInjected
            {
                get { return this.notInjected; }
            }
        }

        [Fact]
        public void BuildUpFillsInjectFieldsFromSingletonsMadeAtFirstResolve()
        {
            IoCContainer.Initialize(null);
            IoCContainer.Instance.Register<IClock, Clock>().AsSingleton();
            // The factory runs only when Counter is first resolved, so Made is still 0 after this
            // registration.
            IoCContainer.Instance.Register<Counter>(SingletonProvider.Create(container => new Counter()));
            Counter.Made = 0;

            Assert.True(IoCContainer.IsInitialized);
            Assert.Equal(0, Counter.Made);
            var first = new Derived();
            var second = new Derived();
            IoCContainer.Instance.BuildUp(first);
            IoCContainer.Instance.BuildUp(second);

            // Two BuildUp calls made only one Counter, and both objects share it.
            Assert.Equal(1, Counter.Made);
            Assert.NotNull(first.Counter);
            Assert.Same(first.Counter, second.Counter);
            Assert.Same(IoCContainer.Instance.Resolve<IClock>(), first.BaseClock);
            Assert.Null(first.NotInjected);

            // greediest constructor it can satisfy, with the registered singleton; unregistered concrete classes are made
            Service service = IoCContainer.Instance.Resolve<Service>();
            // Service has no registration, so the container builds it itself and picks the IClock
            // constructor, filled with the registered singleton.
            Assert.Same(first.BaseClock, service.Clock);
            // Without a singleton registration, each Resolve builds a new Service.
            Assert.NotSame(service, IoCContainer.Instance.Resolve<Service>());
        }
    }
}
