/*
 * Plain data holders passed between the app's device, event and UI code. SendInfo bundles a device
 * string, a key, a payload and a type. BtDevice names a device path. BtEvent carries an event's
 * source, device, numeric code and payload, plus an optional BtParam and BtResponse. None of these
 * types holds logic: each constructor only copies its arguments into public fields, so any field
 * it does not take keeps its default of 0, false or null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace taldevo
{
    public class SendInfo
    {
        public String dev;
        public int key;
        public object obj;
        public int type;

        /// <summary>
        /// Leaves type at its int default of 0.
        /// </summary>
        public SendInfo(String dev, int key, object obj)
        {
            this.dev = dev;
            this.key = key;
            this.obj = obj;
        }

        public SendInfo(String dev, int key, object obj, int type)
        {
            this.dev = dev;
            this.key = key;
            this.obj = obj;
            this.type = type;
        }
    }

    public class BtDevice
	{
		public string devicePath;
		public int haveRelayEquipment;
		public BtDevice()
        {
        }
	}

    public class BtEvent
    {
        public string form;
        public string device;
        public int evt;
        public object obj;

        public int code;
        public string mSubCode;
        public string message;
        public int otaType;
        public int status;
        public int progress;


        /// <summary>
        /// Type, Opcode, OpcodeSN and RelayHeaderFlag are set by no constructor here; they stay 0,
        /// and Param and Response stay null, until assigned directly.
        /// </summary>
        public int Type;
		public int Opcode;
		public int OpcodeSN;
		public int RelayHeaderFlag;
		public BtParam Param;
		public BtResponse Response;

        public BtEvent() { }
        /// <summary>
        /// Sets only form, evt and obj; device, status and progress keep their defaults.
        /// </summary>
        public BtEvent(String form,int evt,object obj)
        {
            this.form = form;
            this.evt = evt;
            this.obj = obj;
        }


        public BtEvent(String form, string device, int status, int progress)
        {
            this.form = form;
            this.device = device;
            this.status = status;
            this.progress = progress;
        }

        /// <summary>
        /// Overwrites form and device only, leaving evt, obj, status and progress as they were.
        /// </summary>
        public void setFrom(string form, string device)
        {
            this.form = form;
            this.device = device;
        }

        public BtEvent(string form, string device, int status)
        {
            this.form = form;
            this.device = device;
            this.status = status;
        }
    }

    public class BtParam
    {
        public int clickStatus;
        public int keyId;
        public String mask;
        /// <summary>
        /// quantity and localRecord start at -1 rather than the int default of 0, so an unassigned
        /// value reads as -1.
        /// </summary>
        public int quantity = -1;
        public int customOp;
        public int mouseDPI;
        public int localRecord = -1;
        public int mouseDpi;
        public bool SwitchMacAddress;
        public int bondStatus;
    }

    /// <summary>
    /// Flat set of fields for a device reply; each stays at its default until assigned, and nothing
    /// here checks the values.
    /// </summary>
    public class BtResponse
    {
        public String companyID;
		public int customOp;
		public int result;
        public int dpi;
        public int charsetType;
        public int codecType;
        public int colorType;
        public String deviceBleAddr;
        public String deviceVersion;
        public int dongleBondMouseStatus;
        public int dongleConnMouseStatus;
        public int mouseBattery;
        public int mouseDpi;
        public bool mouseConnSwitchStatus;
        public int mandatoryUpgradeFlag;
        public String name;
        public int productID;
        public int quantity;
        public int bondStatus;
        public String subVersionName;
        public int supportFunctionKey;
        public int supportHotWord;
        public int supportPowerMode;
        public String ubootVersionName;
        public int vendorID;
        public String versionName;
        public String leftSwingKey;
        public String rightSwingKey;
        public String sideKey;
        public String middleKey;
        public String pairKey;
    }
}
