/*
 * Pairs an entity with the floating-point location it was dropped at; the constructor sets both
 * public fields.
 */
using System.Drawing;
using Garrora.Printing.Shared;

namespace Garrora.Printing {
    public class EntityDropWrapper {
        public Entity Entity;
        public PointF DropLocation;

        public EntityDropWrapper(Entity entity, PointF dropLocation) {
            this.Entity = entity;
            this.DropLocation = dropLocation;
        }
    }
}
