/*
 * Builds its button group as an interlocked UI list, then reads the current selection from that
 * list and forwards mode changes to it, logging through the optional console hook.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number)
        {
        }

        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"{Key}.createGroup.{item}({number}) ");
            // Returns the interlocked subtype, so the casts in Current and setMode can find it.
            return new CPLLCSDKExtensionUIListInterlock(_owner, base.parameter.coverType, 100, item, number);
        }
        public string Current
        {
            get
            {
                // Yields an empty string when _list is null, is another list type, or reports no
                // selection.
                return (this._list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
            }
        }
        public void setMode(string mode)
        {
            // Logs even when the cast below fails and the mode is silently dropped.
            onConsole?.Invoke($"{Key}.setMode: {mode}");
            (this._list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
