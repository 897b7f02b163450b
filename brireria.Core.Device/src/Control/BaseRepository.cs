using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control
{
    /// <summary>
    /// Base of the device repositories. Results given to ToUiThread are posted to the UI context
    /// of the thread that made the repository, or run inline where there is none.
    /// </summary>
    public abstract class BaseRepository
    {
        private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;

        protected BaseRepository(DeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
        }

        public DeviceModel DeviceModel { get; }

        protected void ToUiThread<T>(Action<ResultData<T>>? onResult, ResultData<T> result)
        {
            if (onResult == null)
            {
                return;
            }
            if (_uiContext == null)
            {
                onResult(result);
            }
            else
            {
                _uiContext.Post(_ => onResult(result), null);
            }
        }
    }
}
