/*
 * Resource value whose text is read from this assembly's resource manager. The nested Activator
 * lets the base type create instances from a resource name.
 */
using System.Resources;
using AstraSW.Common.Collections;

namespace BuildingDesign
{
	public class ResourceValue<T> : ResourceValueBase<T>
	{
		public new class Activator : ResourceValueBase<T>.Activator
		{
			protected override ResourceValueBase<T> DoCreateObject(string name)
			{
				return new ResourceValue<T>(name);
			}
		}

		#region ResourceValueBase

		protected override ResourceManager ResourceManager
		{
			get { return Properties.Resources.ResourceManager; }
		}

		public ResourceValue(string name)
			: base(name)
		{
		}

		#endregion
	}
}
