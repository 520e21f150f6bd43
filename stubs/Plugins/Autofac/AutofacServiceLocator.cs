// Stand-in of Autofac.Extras.CommonServiceLocator: a CommonServiceLocator over an Autofac container.
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using CommonServiceLocator;

namespace Autofac.Extras.CommonServiceLocator
{
    public class AutofacServiceLocator : ServiceLocatorImplBase
    {
        readonly IComponentContext _container;

        public AutofacServiceLocator(IComponentContext container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        protected override object DoGetInstance(Type serviceType, string key) =>
            key == null ? _container.Resolve(serviceType) : _container.ResolveNamed(key, serviceType);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) =>
            ((IEnumerable<object>)_container.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType))).ToList();
    }
}
