/*
 * Carries a parameter's old and new instances and classifies the change by which of them is null.
 */
namespace Lorsavo.MagicLens.MLC.Parameters
{
	using System;

	public class ParameterChangedEventArgs : EventArgs
	{
		public ParameterChangedEventArgs(IParameter oldVal, IParameter newVal)
		{
			OldValue = oldVal;
			NewValue = newVal;

			if (oldVal != null && newVal != null)
			{
				Alteration = AlterationType.ValueChanged;
			}
			else if (oldVal == null && newVal != null)
			{
				Alteration = AlterationType.Added;
			}
			else if (oldVal != null && newVal == null)
			{
				Alteration = AlterationType.Removed;
			}
		}

		public AlterationType Alteration { get; private set;  }

		public enum AlterationType
		{
			Added,
			ValueChanged,
			Removed,
        }

		public IParameter OldValue { get; private set; }
		/// <summary>
		/// Listeners such as ParameterBinder treat a null NewValue as a removal and restore their
		/// own fallback value.
		/// </summary>
		public IParameter NewValue { get; private set; }
	}
}
