/*
 * Top of an entity tree: it draws nothing itself, tracks page orientation, and can clear or
 * re-link its children.
 */
using System.Xml.Serialization;
using Garrora.Printing.Core;
using Garrora.Printing.Interfaces;

namespace Garrora.Printing.Shared.Entities
{
    public class RootEntity : Entity
    {
        private bool _LandScape;

        public delegate void OnPageOrientationchangedHandler(bool landscape);

        public event OnPageOrientationchangedHandler OnPageOrientationChanged;

        public bool Landscape
        {
            get
            {
                return _LandScape;
            }
            set
            {
                // Only a real change marks the tree dirty and raises the event. The field is
                // updated first, so handlers see the new orientation.
                if (value != _LandScape)
                {
                    _LandScape = value;
                    RaiseMakeDirty();

                    OnPageOrientationChanged?.Invoke(value);

                }
            }
        }

        public override int Render(IRenderer renderer)
		{
			return (int)RenderState.NoOutput;
		}

		public void Clear()
		{
			// Clear is called on each direct child only; nothing below them is visited from here.
			foreach(Entity c in Children)
			{
				c.Clear();
			}
		}

		public override string ToString()
		{
			return "Root Entity";
		}

		/// <summary>
		/// Sets the parent of every direct child; SetParent carries it down to all nested
		/// entities below them.
		/// </summary>
		public void PatchParent()
		{
			Patch(this);
		}

		private void Patch(Entity current)
		{
			foreach(Entity c in current.Children)
			{
				c.SetParent(current);
			}
		}

		public override object Clone()
		{
			return ObjctCopy.Copy<RootEntity>(this);
		}
	}

}
