// Stand-in for Prism (not served here): a small replacement with only the members that the capture
// screen calls. BindableBase and DelegateCommand do their real work; the module, container and
// region interfaces are implemented by the program's start, which does the host's part.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;
        // CanExecuteChanged is raised on the thread that made the command (the UI thread), even
        // when an observed property changes on another thread.
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public bool CanExecute(object parameter) => canExecuteMethod();

        public void Execute(object parameter) => executeMethod();

        /// <summary>
        /// Raises CanExecuteChanged whenever the property named by the expression, e.g.
        /// () => CanConnect, changes on the object that owns it.
        /// </summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            var property = (MemberExpression)propertyExpression.Body;
            var owner = (INotifyPropertyChanged)Expression.Lambda(property.Expression).Compile().DynamicInvoke();
            owner.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == property.Member.Name) RaiseCanExecuteChanged();
            };
            return this;
        }

        private void RaiseCanExecuteChanged()
        {
            if (synchronizationContext == null || synchronizationContext == SynchronizationContext.Current)
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            else
                synchronizationContext.Post(state => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
    }

    public interface IContainerRegistry
    {
        void RegisterForNavigation<TView>();
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry);
        void OnInitialized(Prism.Ioc.IContainerProvider containerProvider);
    }
}

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }
}
