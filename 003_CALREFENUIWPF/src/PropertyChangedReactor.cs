/*
 * Follows a dotted property path from a root object, keeps the value at its end, and calls a
 * handler when that value changes. It listens weakly to PropertyChanged on every object along the
 * path. When one segment changes, the objects after it are re-read and their listeners moved to
 * the new objects, and the handler runs only if the final value differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace CALREFEN.UI.WPF
{
	public class PropertyChangedReactor<TValue> : IWeakEventListener
	{
		/// <summary>
		/// _propertyPath[i] is read from _sourcePath[i]; for path "A.B" with root r, _sourcePath
		/// holds r and r.A, and Value is r.A.B.
		/// </summary>
		private readonly PropertyInfo[] _propertyPath;
		private readonly object[] _sourcePath;

		public PropertyChangedReactor(object source, string path, Action<PropertyChangedReactor<TValue>, TValue, TValue> handler, ThreadedExecutionMode handlerExecutionMode = ThreadedExecutionMode.ExecuteInCurrentThread)
		{
			var propList = new List<PropertyInfo>();
			var type = source.GetType();
			// Each segment is looked up on the declared property type, not on the runtime object,
			// so a property that exists only on a subclass fails here.
			foreach (var prop in path.Split('.'))
			{
				var propInfo = type.GetProperty(prop);
				if (propInfo == null)
				{
					throw new ArgumentException(string.Format("Path cannot be resolved: '{0}'", path));
				}

				propList.Add(propInfo);
				type = propInfo.PropertyType;
			}
			// TValue must accept the final declared type; with TValue of object, every resolvable
			// path passes.
			if (!typeof(TValue).IsAssignableFrom(type))
			{
				throw new ArgumentException("Type mismatch between reactor and property.");
			}

			this._propertyPath = propList.ToArray();
			this._sourcePath = new object[this._propertyPath.Length];
			this._sourcePath[0] = source;

			this.Handler = handler;
			this.HandlerThreadedExecutionMode = handlerExecutionMode;

			// Values are read before listening starts; filling begins at index 1 because slot 0 is
			// the root itself.
			this.UpdateValues(1);
			this.BindPath(0);
		}

		public object Source => this._sourcePath[0];
		public Action<PropertyChangedReactor<TValue>, TValue, TValue> Handler { get; set; }
		public ThreadedExecutionMode HandlerThreadedExecutionMode { get; set; }

		public IValueConverter Converter { get; set; }

		public TValue Value { get; private set; }
		public object ValueSource => this._sourcePath[this._sourcePath.Length - 1];
		public PropertyInfo ValueProperty => this._propertyPath[this._propertyPath.Length - 1];

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType != typeof(PropertyChangedEventManager) || sender == null || !(e is PropertyChangedEventArgs))
				return true;

			var propEvArgs = (PropertyChangedEventArgs)e;
			for (int i = 0; i < this._propertyPath.Length; i++)
			{
				if (this._sourcePath[i] == sender && propEvArgs.PropertyName == this._propertyPath[i].Name)
				{
					var oldValue = this.Value;

					// Objects after segment i may have been replaced, so their listeners are
					// removed before re-reading and added to the new objects afterwards, while the
					// root and earlier segments keep theirs.
					this.UnbindPath(i + 1);
					this.UpdateValues(i + 1);
					this.BindPath(i + 1);

					var newValue = this.Value;
					// The handler fires only when the new value differs by Equals, with null
					// counting as different from any non-null value.
					if ((newValue != null && !newValue.Equals(oldValue)) || (newValue == null && oldValue != null))
					{
						this.CallHandler(oldValue, newValue);
					}
					return true;
				}
			}
			return true;
		}

		private void BindPath(int fromIndex)
		{
			for (int i = fromIndex; i < this._propertyPath.Length; i++)
			{
				if (this._sourcePath[i] is INotifyPropertyChanged src)
				{
					// Listener registration is marshalled to the application thread.
					ThreadingOperations.ExecuteOrInvokeInAppThread(() => PropertyChangedEventManager.AddListener(src, this, this._propertyPath[i].Name));
				}
			}
		}

		private void UnbindPath(int fromIndex)
		{
			for (int i = fromIndex; i < this._propertyPath.Length; i++)
			{
				if (this._sourcePath[i] is INotifyPropertyChanged src)
				{
					ThreadingOperations.ExecuteOrInvokeInAppThread(() => PropertyChangedEventManager.RemoveListener(src, this, this._propertyPath[i].Name));
				}
			}
		}

		private void UpdateValues(int fromIndex)
		{
			int tIdx = this._propertyPath.Length - 1;
			for (int i = fromIndex; i < this._sourcePath.Length; i++)
			{
				object p = this._sourcePath[i - 1];
				this._sourcePath[i] = (p != null) ? this._propertyPath[i - 1].GetValue(p, null) : (object)null;
			}
			object t = this._sourcePath[tIdx];
			this.Value = (t != null) ? (TValue)this._propertyPath[tIdx].GetValue(t, null) : default(TValue);
		}

		internal void CallHandler(TValue oldValue, TValue newValue)
		{
			if (Handler == null)
				return;

			// The handler runs in HandlerThreadedExecutionMode and receives this reactor, so it
			// can read ValueSource and ValueProperty.
			ThreadingOperations.Execute(() => Handler(this, oldValue, newValue), this.HandlerThreadedExecutionMode);
		}
	}
}
