/*
 * Connects the fields and properties of one target object that are marked with ParameterBinding to
 * parameters in the injected ParameterManager. The constructor collects the marked members by
 * reflection. Bind records each member's current value, applies any existing parameter and
 * subscribes to that parameter's change event. Unbind unsubscribes and, by default, writes the
 * recorded values back.
 */
namespace Lorsavo.MagicLens.MLC.Parameters
{
	using System.Collections.Generic;
	using System.Reflection;
	using Core.IoC;
	using Core.Logger;

	public class ParameterBinder
	{
		[Inject]
		protected ParameterManager parameterManager;

		private List<BindingBase> bindings;

		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

		/// <summary>
		/// InitialValue holds the member's value from the last Bind; it is used both for restoring
		/// on Unbind and when the parameter is removed.
		/// </summary>
		private abstract class BindingBase
		{
			public object TargetObject { get; set; }
			public int IdHash { get; set; }
			public object InitialValue { get; set; }

			public void Bind(ParameterManager manager)
			{
				InitialValue = GetValue();
				var p = manager[IdHash];
				if (p != null)
				{
					SetValue(p.Value);
				}

				var e = manager.GetEvent(IdHash);
				// Removing before adding keeps a single subscription when Bind runs more than
				// once.
				e.ParameterChangedEvent -= HandleParameterChanged;
				e.ParameterChangedEvent += HandleParameterChanged;
			}

			public void Unbind(ParameterManager manager, bool restore)
			{
				if(restore)
				{
					SetValue(InitialValue);
				}

				var e = manager.GetEvent(IdHash);
				e.ParameterChangedEvent -= HandleParameterChanged;
			}

			private void HandleParameterChanged(object sender, ParameterChangedEventArgs e)
			{
				object newValue;

				if (e.NewValue != null)
				{
					newValue = e.NewValue.Value;
				}
				else
				{
					// A null NewValue marks a removed parameter, so the member falls back to the
					// value it had at Bind.
					newValue = InitialValue;
				}

				SetValue(newValue);
			}

			protected abstract void SetValue(object value);
			protected abstract object GetValue();
		}

		private class BoundField : BindingBase
		{
			public FieldInfo FieldInfo { get; set; }

			protected override void SetValue(object value)
			{
				var valueType = value?.GetType();
				// Types must match exactly: a boxed int sent to a float field is logged and
				// ignored rather than converted, while null is always passed on to SetValue.
				if (value == null || valueType == FieldInfo.FieldType)
				{
					FieldInfo.SetValue(TargetObject, value);
				}
				else
				{
					Log.ErrorFormat("Binding type missmatch! Field {0} Expected {1} received {2}", FieldInfo.Name, FieldInfo.FieldType, valueType);
				}
			}

			protected override object GetValue()
			{
				return FieldInfo.GetValue(TargetObject);
			}
		}

		private class BoundProperty : BindingBase
		{
			public PropertyInfo PropertyInfo { get; set; }

			protected override void SetValue(object value)
			{
				var valueType = value?.GetType();
				if (value == null || valueType == PropertyInfo.PropertyType)
				{
					PropertyInfo.SetValue(TargetObject, value, null);
				}
				else
				{
					Log.ErrorFormat("Binding type missmatch! Property {0} Expected {1} received {2}", PropertyInfo.Name, PropertyInfo.PropertyType, valueType);
				}
			}

			protected override object GetValue()
			{
				return PropertyInfo.GetValue(TargetObject, null);
			}
		}

		/// <summary>
		/// Finds all fields and properties with the ParameterBinding attribute.
		/// </summary>
		public ParameterBinder(object target)
		{
			// Runs first so that parameterManager is injected before Bind or Unbind use it.
			IoCContainer.Instance.BuildUp(this);

			bindings = new List<BindingBase>();

			var t = target.GetType();
			var fields = t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			foreach (var field in fields)
			{
				object[] attributes = field.GetCustomAttributes(typeof(ParameterBinding), false);
				if (attributes != null && attributes.Length > 0)
				{
					// Only the first ParameterBinding of a member is read, and its precomputed
					// IdHash becomes the lookup key.
					var attribute = attributes[0] as ParameterBinding;
					var bf = new BoundField();
					bf.IdHash = attribute.IdHash;
					bf.FieldInfo = field;
					bf.TargetObject = target;
					bindings.Add(bf);
				}
			}

			var properties = t.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			foreach (var prop in properties)
			{
				object[] attributes = prop.GetCustomAttributes(typeof(ParameterBinding), false);
				if (attributes != null && attributes.Length > 0)
				{
					var attribute = attributes[0] as ParameterBinding;
					var bp = new BoundProperty();
					bp.IdHash = attribute.IdHash;
					bp.PropertyInfo = prop;
					bp.TargetObject = target;
					bindings.Add(bp);
				}
			}
		}

		public ParameterManager ParameterManager
		{
			get { return parameterManager; }
		}

		public void Bind()
		{
			foreach (var binding in bindings)
			{
				binding.Bind(parameterManager);
			}
		}

		/// <summary>
		/// restore defaults to true, which puts back each member's value from its last Bind.
		/// </summary>
		public void Unbind(bool restore = true)
		{
			foreach (var binding in bindings)
			{
				binding.Unbind(parameterManager, restore);
			}
		}
	}
}
