/*
 * Base types for models that wrap a data value. The non-generic class only adds a shared base over
 * CoreMVVM. The generic one keeps the constructor's value in a protected field, which GetData
 * returns unless a subclass overrides it.
 */
namespace BradaRa.Client.ViewModels.Core
{
    public abstract class BaseDataModel : CoreMVVM
    {
        #region Constructors
        public BaseDataModel()
            : base()
        {

        }
        #endregion
    }

    public abstract class BaseDataModel<T> : BaseDataModel
    {
        #region Fields
        protected T _data;
        #endregion

        #region Constructors
        public BaseDataModel(T data)
            : base()
        {
            _data = data;
        }
        #endregion

        #region Methods
        public virtual T GetData()
        { 
            return _data;
        }
        #endregion
    }
}
