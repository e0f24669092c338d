/*
 * Abstract event arguments carrying one Axis, set once in the constructor and read-only
 * afterwards.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;

    public abstract class LightGuideValidationTestAxisChangedEventArgsBase : EventArgs
    {
        protected LightGuideValidationTestAxisChangedEventArgsBase(Axis axis)
        {
            this.Axis = axis;
        }

        public Axis Axis { get; }
    }
}
