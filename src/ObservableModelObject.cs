/*
 * Base for binding wrappers that hold one model object and add property-change notification
 * through NotifyPropertyChangedBase.
 */
using NationalInstruments;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class ObservableModelObject<T> : NotifyPropertyChangedBase
    {
        public ObservableModelObject(T modelObject)
        {
            this.ModelObject = modelObject;
        }

        /// <summary>
        /// Set once by the constructor; derived classes read it to compute bound properties.
        /// </summary>
        protected T ModelObject { get; private set; }

        public T GetModelObject()
        {
            return ModelObject;
        }
    }
}
