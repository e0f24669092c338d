/*
 * Base for objects that report property changes and can be disposed once. Property setters go
 * through SetPropertyBackingField. It compares the old and new values, stores the new one, runs an
 * optional callback with the old value, and then raises PropertyChanged. The overloads differ in
 * their callbacks and in an optional lock around the compare-and-store. Dispose goes through a
 * nested DisposableBase, so DisposeManaged runs at most once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Aldatro.Common
{
	/// <summary>
	/// A disposable object that notifies property changes; dynamic so that view models can expose members of their models.
	/// </summary>
	public abstract class ObservableBase : DynamicObject, INotifyPropertyChanged, IDisposable
	{
		#region Fields

		/// <summary>
		/// Composition stands in for inheriting DisposableBase, since C# allows only one base class
		/// and this one is DynamicObject.
		/// </summary>
		private readonly Disposer disposer;

		#endregion Fields

		#region Constructors

		protected ObservableBase()
		{
			disposer = new Disposer(this);
		}

		#endregion Constructors

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Properties

		public bool IsDisposed
		{
			get { return disposer.IsDisposed; }
		}

		#endregion Properties

		#region Methods

		public void Dispose()
		{
			disposer.Dispose();
		}

		protected virtual void DisposeManaged()
		{
		}

		protected bool SetPropertyBackingField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			return SetPropertyBackingField(ref field, value, (Action<T>)null, propertyName, null);
		}

		protected bool SetPropertyBackingField<T>(ref T field, T value, Action onChanged, [CallerMemberName] string propertyName = null, object accessLock = null)
		{
			// Wraps the parameterless callback as an Action<T> that ignores the old value; a null
			// callback stays null.
			return SetPropertyBackingField(ref field, value, onChanged == null ? null : new Action<T>(_ => onChanged()), propertyName, accessLock);
		}

		protected bool SetPropertyBackingField<T>(ref T field, T value, Action onChanging, Action onChanged, [CallerMemberName] string propertyName = null)
		{
			// Equality is checked first so that onChanging runs only when the value will really
			// change; the overload called below checks once more.
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			onChanging?.Invoke();
			return SetPropertyBackingField(ref field, value, onChanged, propertyName);
		}

		/// <summary>
		/// Returns false, with no callback and no event, when the values are equal. With a lock,
		/// only the compare and store are guarded; the callback and event run after the lock is
		/// released.
		/// </summary>
		protected bool SetPropertyBackingField<T>(ref T field, T value, Action<T> onChanged, [CallerMemberName] string propertyName = null, object accessLock = null)
		{
			T oldValue;
			if (accessLock != null)
			{
				lock (accessLock)
				{
					if (EqualityComparer<T>.Default.Equals(field, value))
						return false;
					oldValue = field;
					field = value;
				}
			}
			else
			{
				if (EqualityComparer<T>.Default.Equals(field, value))
					return false;
				oldValue = field;
				field = value;
			}

			// The callback runs before PropertyChanged, so event handlers see any state the
			// callback updated.
			if (onChanged != null)
				onChanged(oldValue);
			NotifyPropertyChanged(propertyName);
			return true;
		}

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(propertyName);
		}

		protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
		{
			// Expects a member access such as () => Name; any other lambda body makes the cast
			// throw.
			NotifyPropertyChanged(((MemberExpression)property.Body).Member.Name);
		}

		protected void NotifyAllPropertiesChanged()
		{
			// Under INotifyPropertyChanged, an empty name means that all properties have changed.
			OnPropertyChanged(string.Empty);
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Methods

		#region Nested Types

		private sealed class Disposer : DisposableBase
		{
			private readonly ObservableBase owner;

			public Disposer(ObservableBase owner)
			{
				this.owner = owner;
			}

			protected override void DisposeManaged()
			{
				owner.DisposeManaged();
			}
		}

		#endregion Nested Types
	}
}
