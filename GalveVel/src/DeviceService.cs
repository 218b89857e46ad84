/*
 * Wraps a native device SDK behind managed events and query methods. The constructor sets the app
 * id, copies the optional configuration into unmanaged memory, and initializes the SDK with five
 * callbacks. Only if that succeeds does it register nine more callbacks; on either path it then
 * frees the copied configuration. Each native callback turns its native arguments, and any
 * SDK-owned memory, into managed event args and raises the matching public event on the thread
 * pool through BeginInvokeEach. The remaining members call SdkNative directly, and
 * GetAllAvailableDevices copies an unmanaged array of device records into managed Device objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using GalveVel.Interop;

namespace GalveVel
{
    internal class DeviceService : IDeviceService
    {
        #region Initialization

        /// <summary>
        /// Each callback delegate is held in a field so it stays reachable as long as this instance
        /// does; native code keeps only a function pointer, which becomes invalid if the delegate
        /// behind it is garbage collected.
        /// </summary>
        private FirstScanForDevicesDoneFunc _firstScanDoneDelegate;
        private DeviceAttachedFunc _deviceAttachedDelegate;
        private DeviceRemovedFunc _deviceDetachedDelegate;
        private ButtonInDataRawHidFunc _buttonInDataRawHidDelegate;
        private ButtonInDataTranslatedFunc _buttonInDataTranslatedDelegate;        
        private BusylightFunc _busyLightDelegate;
        private PairingListFunc _pairingListDelegate;
        private LogProgressFunc _loggingDelegate;
        private RegisterFirmwareUpdateProgressFunc _registerFirmwareUpdateProgressDelegate;
        private RemoteMmiFunc _registerRemoteMmiDelegate;
        private BatteryStatusFunc _batteryStatusUpdatedelegate;
        private SoftPhoneFocusChangeFunc _softPhoneFocusChangedelegate;
        private CameraReadyFunc _cameraReadydelegate;
        private CameraSmartTrackingOptFunc _cameraSmartTrackingOptdelegate;
        
        /// <summary>
        /// These events are raised from SDK callback threads through the thread pool, so handlers
        /// can run concurrently with each other and with the code that subscribed them.
        /// </summary>
        public event EventHandler<EventArgs> FirstScanDone;
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;
        public event EventHandler<RawButtonInputEventArgs> RawButtonInput;        
        public event EventHandler<BluetoothPairingListEventArgs> BluetoothPairingList;
        public event EventHandler<LoggingEventArgs> LoggingInput;
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressInput;
        public event EventHandler<RemoteMmiEventArgs> RemoteMmiInput;
        public event EventHandler<BatteryStatusUpdateEventArgs> BatteryStatusUpdateInput;
        public event EventHandler<BusylightEventArgs> BusylightUpdateInput;
        public event EventHandler<SoftPhoneFocusChangeEventArgs> SoftPhoneFocusChangeInput;
        public event EventHandler<CameraReadyEventArgs> CameraReadyInput;
        public event EventHandler<CameraSmartTrackingEventArgs> CameraSmartTrackingEventInput;

        /// <summary>
        /// Buffer for the version text with capacity 50, filled on the first read of SdkVersion and
        /// reused afterwards.
        /// </summary>
        public StringBuilder _version = new StringBuilder(50);

        internal DeviceService(string appId, IConfigurationParams configurationParams)
        {
            // The app id is passed to the SDK before Ixmeren_Initialize runs.
            SetAppId(appId);

            // The delegates are stored in the fields first, and those same field values are what
            // get passed to the SDK below, so every object native code points to is one this
            // instance keeps alive.
            _firstScanDoneDelegate = FirstScanDoneEvent;
            _deviceDetachedDelegate = DeviceDetachedEvent;
            _deviceAttachedDelegate = DeviceAttachedEvent;
            _buttonInDataRawHidDelegate = ButtonCallbackRawEvent;
            _buttonInDataTranslatedDelegate = ButtonCallbackTranslatedEvent;            
            _busyLightDelegate = BusyLightEvent;
            _pairingListDelegate = PairingListEvent;
            _loggingDelegate = LoggingEvent;
            _registerFirmwareUpdateProgressDelegate = FirmwareUpdateProgressEvent;
            _registerRemoteMmiDelegate = RemoteMmiEvent;
            _batteryStatusUpdatedelegate = BatteryStatusUpdateEvent;
            _softPhoneFocusChangedelegate = SoftPhoneFocusChangeEvent;
            _cameraReadydelegate = CameraReadyEvent;
            _cameraSmartTrackingOptdelegate = CameraSmartTrackingEvent;
            
            //Marshalling of the configuration params
            var intPtr = IntPtr.Zero;
            // When configurationParams is null, intPtr keeps IntPtr.Zero and Ixmeren_Initialize
            // receives a null configuration pointer.
            var configParams = new ConfigParams();

            if (configurationParams != null)
            {
                //Cloud config params
                if (configurationParams.CloudConfig != null)
                {
                    var cloudConfigParams = new ConfigParamsCloud()
                    {
                        BlockAllNetworkAccess = configurationParams.CloudConfig.BlockAllNetworkAccess,
                        BaseUrlCapabilities = configurationParams.CloudConfig.BaseUrlCapabilities,
                        BaseUrlFw = configurationParams.CloudConfig.BaseUrlFirmware,
                        Proxy = configurationParams.CloudConfig.Proxy
                    };

                    // The block is freshly allocated and holds garbage, so fDeleteOld is false;
                    // true would try to free whatever the uninitialized memory seemed to point to.
                    intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(cloudConfigParams));
                    Marshal.StructureToPtr(cloudConfigParams, intPtr, false);
                    // intPtr is reused for the outer block below, so after this line the cloud
                    // block is reachable only through configParams.CloudConfigParams, which is how
                    // it is freed at the end.
                    configParams.CloudConfigParams = intPtr;
                }
                // This copy is an ANSI string in unmanaged memory, freed at the end with the
                // other blocks.
                configParams.Reserved = Marshal.StringToHGlobalAnsi(configurationParams.Reserved);

                // The outer struct is marshalled only after CloudConfigParams and Reserved are
                // set, because StructureToPtr copies the field values at the moment of the call
                // and later changes to configParams would not reach the unmanaged copy.
                intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(configParams));
                Marshal.StructureToPtr(configParams, intPtr, false);
            }

            // The SDK receives the five core callbacks plus the configuration pointer and reports
            // success as a bool.
            var result = SdkNative.Ixmeren_Initialize(
                _firstScanDoneDelegate,
                _deviceAttachedDelegate,
                _deviceDetachedDelegate,
                _buttonInDataRawHidDelegate,
                _buttonInDataTranslatedDelegate,
                intPtr);
            
            // The remaining nine callbacks are registered only after a successful initialize; on
            // failure none of them is handed to the SDK.
            if (result)
            {
                //Start receiving events after initialize
                SdkNative.Ixmeren_RegisterBusylightEvent(_busyLightDelegate);
                SdkNative.Ixmeren_RegisterPairingListCallback(_pairingListDelegate);
                SdkNative.Ixmeren_RegisterLogProgressCallBack(_loggingDelegate);
                SdkNative.Ixmeren_RegisterFirmwareProgressCallBack(_registerFirmwareUpdateProgressDelegate);
                SdkNative.Ixmeren_RegisterRemoteMmiCallback(_registerRemoteMmiDelegate);
                SdkNative.Ixmeren_RegisterBatteryStatusUpdateCallback(_batteryStatusUpdatedelegate);
                SdkNative.Ixmeren_RegisterFocusChangeCallback(_softPhoneFocusChangedelegate);
                SdkNative.Ixmeren_RegisterCameraReadyCallBack(_cameraReadydelegate);
                SdkNative.Ixmeren_RegisterCameraSmartTrackingOptCallBack(_cameraSmartTrackingOptdelegate);
            }
            else
            {
                //Unable to initialize, exit and call unintialize.
                Uninitialize();
            }
            
            //Release the marshalled aux memory. The SDK no longer requires it at this point.
            if (configParams.CloudConfigParams != IntPtr.Zero)
            {
                // Frees the copies of the cloud config's strings that StructureToPtr made.
                Marshal.DestroyStructure(configParams.CloudConfigParams, typeof(ConfigParamsCloud));
            }
            // DestroyStructure releases only what the struct's fields own; this call frees the
            // cloud block itself. Both the success and the failure path reach this cleanup.
            Marshal.FreeHGlobal(configParams.CloudConfigParams);
            Marshal.FreeHGlobal(configParams.Reserved);
            // If configurationParams was null, these frees get IntPtr.Zero, which FreeHGlobal
            // accepts as a no-op.
            Marshal.FreeHGlobal(intPtr);
        }

        #endregion
        #region shutdown

        /// <summary>
        /// DeInitialize the SDK. Shutdown all processes, comms and release any resources that were used
        /// </summary>
        public void Uninitialize()
        {
            // Also called by the constructor when initialization fails.
            SdkNative.Ixmeren_Uninitialize();
        }

        #endregion
        #region Events from sdk

        /// <summary>
        /// Each SDK callback copies the event to a local first, so a handler removed on another
        /// thread between the null check and the invoke cannot cause a NullReferenceException.
        /// BeginInvokeEach runs the handlers on the thread pool, so the native callback thread
        /// returns without waiting for subscribers.
        /// </summary>
        private void FirstScanDoneEvent()
        {
            EventHandler<EventArgs> localFirstScanDone = FirstScanDone;
            if (localFirstScanDone == null)
            {
                return;
            }

            // EventArgs.Empty is a shared instance, so this callback allocates no args object.
            BeginInvokeEach(localFirstScanDone, EventArgs.Empty);
        }

        private void DeviceDetachedEvent(ushort deviceId)
        {
            EventHandler<DeviceRemovedEventArgs> localDeviceRemoved = DeviceRemoved;
            if (localDeviceRemoved == null)
            {
                return;
            }

            // Args are built only once a subscriber is known to exist, so with no subscribers the
            // callback allocates nothing.
            var args = new DeviceRemovedEventArgs { DeviceId = deviceId };

            BeginInvokeEach(localDeviceRemoved, args);
        }

        /// <summary>
        /// The copy and the SDK free happen before the subscriber check, so the SDK's memory is
        /// released even when nobody listens.
        /// </summary>
        private void DeviceAttachedEvent(Ixmeren_DeviceInfo deviceInfo)
        {
            // Every string is copied out of SDK memory here, before Ixmeren_FreeDeviceInfo below;
            // reading these pointers after that call would read freed memory. PtrToStringAnsi
            // yields null for a zero pointer, so absent strings become null properties.
            var device = new Device
            {
                DeviceId             = deviceInfo.DeviceId,
                ProductId            = deviceInfo.ProductId,
                VendorId             = deviceInfo.VendorId,
                Name                 = Marshal.PtrToStringAnsi(deviceInfo.DeviceName),
                ParentInstanceId     = Marshal.PtrToStringAnsi(deviceInfo.ParentInstanceId),
                UsbDevicePath        = Marshal.PtrToStringAnsi(deviceInfo.UsbDevicePath),
                ErrorStatus          = deviceInfo.ErrorStatus,
                IsDongleDevice       = deviceInfo.IsDongleDevice,
                DongleName           = Marshal.PtrToStringAnsi(deviceInfo.DongleName),                               
                VariantType          = Marshal.PtrToStringAnsi(deviceInfo.VariantType),
                SerialNumber         = Marshal.PtrToStringAnsi(deviceInfo.SerialNumber),
                IsInFirmwareUpdateMode = deviceInfo.IsInFirmwareUpdateMode,
                DeviceConnectionType = deviceInfo.DeviceConnectionType,
            };

            //Free the aux memory that was allocated by the SDK
            SdkNative.Ixmeren_FreeDeviceInfo(deviceInfo);

            EventHandler<DeviceAddedEventArgs> localDeviceAdded = DeviceAdded;
            if (localDeviceAdded == null)
            {
                return;
            }

            var args = new DeviceAddedEventArgs
            {
                Device = device
            };

            BeginInvokeEach(localDeviceAdded, args);
        }

        /// <summary>
        /// The HID usage page, usage and pressed state pass through unchanged; no translation
        /// happens on this path.
        /// </summary>
        private void ButtonCallbackRawEvent(ushort deviceId, ushort usagePage, ushort usage, bool buttonInData)
        {
            EventHandler<RawButtonInputEventArgs> localRawButtonInput = RawButtonInput;
            if (localRawButtonInput == null)
            {
                return;
            }

            var args = new RawButtonInputEventArgs
            {
                DeviceId = deviceId,
                UsagePage = usagePage,
                Usage = usage, 
                Value = buttonInData
            };

            BeginInvokeEach(localRawButtonInput, args);
        }

        /// <summary>
        /// Carries the SDK's already translated button id, unlike the raw callback above.
        /// </summary>
        private void ButtonCallbackTranslatedEvent(ushort deviceId, HidInputDef buttonId, bool buttonInData)
        {
            EventHandler<TranslatedButtonInputEventArgs> localTranslatedButtonInput = TranslatedButtonInput;
            if (localTranslatedButtonInput == null)
            {
                return;
            }

            var args = new TranslatedButtonInputEventArgs
            {
                DeviceId = deviceId,
                ButtonId = buttonId,
                Value = buttonInData
            };

            BeginInvokeEach(localTranslatedButtonInput, args);
        }

        /// <summary>
        /// The busylight status is forwarded as the SDK's enum value, without mapping.
        /// </summary>
        private void BusyLightEvent(ushort deviceID, UsbBusylight eStatus)
        {
            EventHandler<BusylightEventArgs> localBusyLightInput = BusylightUpdateInput;
            if (localBusyLightInput == null)
            {
                return;
            }

            var args = new BusylightEventArgs
            {
                DeviceId = deviceID,
                Status = eStatus
            };

            BeginInvokeEach(localBusyLightInput, args);
        }

        /// <summary>
        /// Reads a header struct holding a count and a pointer to a contiguous array of
        /// paired-device records, copies each record, then frees the whole list. A zero pointer
        /// returns at once, so nothing is freed and no event is raised.
        /// </summary>
        private void PairingListEvent(ushort deviceId, IntPtr pairingList)
        {
            if (pairingList == IntPtr.Zero)
            {
                return;
            }

            var availableDevices = new List<IBluetoothDevice>();
            // The header is copied into a managed struct, so advancing result.PairedDeviceInfo
            // below moves only this local copy and leaves the SDK's header untouched for the free
            // call.
            var result = (IxmerenPairingList)Marshal.PtrToStructure(pairingList, typeof(IxmerenPairingList));

            var searchStatus = result.SearchStatus;
            var pairedDeviceInfo = new IxmerenPairedDevice[result.PairedDeviceCount];
            var structSize = Marshal.SizeOf(typeof(IxmerenPairedDevice));
            // Records are read at the moving pointer, which advances by one struct size per step:
            // with a count of 3 and a size of S, reads happen at p, p + S and p + 2S.
            for (var i = 0; i < result.PairedDeviceCount; i++)
            {
                pairedDeviceInfo[i] = (IxmerenPairedDevice)Marshal.PtrToStructure(result.PairedDeviceInfo, typeof(IxmerenPairedDevice));
                // An exception while building one entry drops only that entry; the pointer still
                // advances, so the next record is read from the right offset.
                try
                {
                    availableDevices.Add(new BluetoothDevice
                    {
                        BluetoothAddress = pairedDeviceInfo[i].DeviceBTAddr,
                        Name = pairedDeviceInfo[i].DeviceName,
                        IsConnected = pairedDeviceInfo[i].IsConnected
                    });
                }
                catch { }

                // Both branches advance by structSize, which Marshal.SizeOf already computes for
                // the current process's pointer width.
                if (Environment.Is64BitProcess)
                {
                    result.PairedDeviceInfo = IntPtr.Add(result.PairedDeviceInfo, structSize);
                }
                else
                {
                    result.PairedDeviceInfo = IntPtr.Add(result.PairedDeviceInfo, structSize);
                }
            }
            
            //Since we have a pointer to the sdk allocated memory inside a local variable it's good practice to free this right away.
            SdkNative.Ixmeren_FreePairingList(pairingList);

            // The subscriber check comes after the free, so the SDK's list is released whether or
            // not anyone is subscribed.
            var localBluetoothPairingList = BluetoothPairingList;
            if (localBluetoothPairingList == null)
            {
                return;
            }

            // searchStatus was read from the header before the free, so the args contain no
            // pointers into released memory.
            var args = new BluetoothPairingListEventArgs
            {
                DeviceId = deviceId,
                AvailableDevices = availableDevices,
                SearchStatus = searchStatus
            };

            BeginInvokeEach(localBluetoothPairingList, args);
        }

        private void LoggingEvent(ushort deviceId, LogEventTypeDef type, bool bSuccess)
        {
            EventHandler<LoggingEventArgs> localLoggingInput = LoggingInput;
            if (localLoggingInput == null)
            {
                return;
            }

            var args = new LoggingEventArgs
            {
                DeviceId = deviceId,
                LogType = type,
                Success = bSuccess
            };

            BeginInvokeEach(localLoggingInput, args);
        }

        /// <summary>
        /// Percentage is forwarded exactly as the SDK reports it, with no clamping or scaling here.
        /// </summary>
        private void FirmwareUpdateProgressEvent(ushort deviceId, FirmwareEventTypeDef type, FirmwareEventStatusDef status, ushort percentage)
        {
            EventHandler<FirmwareUpdateProgressEventArgs> localFirmwareUpdateProgress = FirmwareUpdateProgressInput;
            if (localFirmwareUpdateProgress == null)
            {
                return;
            }

            var args = new FirmwareUpdateProgressEventArgs
            {
                DeviceId = deviceId,
                Type = type,
                Status = status,
                Percentage = percentage
            };

            BeginInvokeEach(localFirmwareUpdateProgress, args);
        }

        private void RemoteMmiEvent(ushort deviceID, RemoteMmiType type, RemoteMmiInput action)
        {
            EventHandler<RemoteMmiEventArgs> localRemoteMmiResult = this.RemoteMmiInput;
            if (localRemoteMmiResult == null)
            {
                return;
            }

            var args = new RemoteMmiEventArgs
            {
                DeviceId = deviceID,
                Type = type,
                Action = action
            };

            BeginInvokeEach(localRemoteMmiResult, args);
        }

        /// <summary>
        /// Level, charging and low-battery flags are forwarded unchanged in one event.
        /// </summary>
        private void BatteryStatusUpdateEvent(ushort deviceID, int levelInPercent, bool charging, bool batteryLow)
        {
            EventHandler<BatteryStatusUpdateEventArgs> localBatteryStatusEvent = BatteryStatusUpdateInput;
            if (localBatteryStatusEvent == null)
            {
                return;
            }

            var args = new BatteryStatusUpdateEventArgs
            {
                DeviceId = deviceID,
                LevelInPercent = levelInPercent,
                Charging = charging,
                BatteryLow = batteryLow,
            };

            BeginInvokeEach(localBatteryStatusEvent, args);
        }

        /// <summary>
        /// This event carries no device id, only the focus flag.
        /// </summary>
        private void SoftPhoneFocusChangeEvent(bool bInfocus)
        {
            EventHandler<SoftPhoneFocusChangeEventArgs> localSoftPhoneFocusChangeEvent = SoftPhoneFocusChangeInput;
            if (localSoftPhoneFocusChangeEvent == null)
            {
                return;
            }

            var args = new SoftPhoneFocusChangeEventArgs
            {
                FocusChange = bInfocus
            };

            BeginInvokeEach(localSoftPhoneFocusChangeEvent, args);
        }

        private void CameraReadyEvent(ushort deviceId)
        {
            EventHandler<CameraReadyEventArgs> localCameraReady = CameraReadyInput;
            if (localCameraReady == null)
            {
                return;
            }

            var args = new CameraReadyEventArgs
            {
                DeviceId = deviceId
            };

            BeginInvokeEach(localCameraReady, args);
        }

        /// <summary>
        /// The tracking option is forwarded as the SDK's enum value.
        /// </summary>
        private void CameraSmartTrackingEvent(ushort deviceID, CameraSmartTrackingOpt eType)
        {
            EventHandler<CameraSmartTrackingEventArgs> localCameraSmartTrackingEvent = CameraSmartTrackingEventInput;
            if (localCameraSmartTrackingEvent == null)
            {
                return;
            }

            var args = new CameraSmartTrackingEventArgs
            {
                DeviceId = deviceID,
                Type = eType
            };

            BeginInvokeEach(localCameraSmartTrackingEvent, args);
        }

        #endregion
        #region Standard HID events from devices
        
        /// <summary>
        /// Gets a value indicating whether standard HID events from the devices are enabled
        /// </summary>
        public bool IsStdHIDEventsFromIxmerenDevicesEnabled => SdkNative.Ixmeren_IsStdHidEventsFromIxmerenDevicesEnabled();

        /// <summary>
        /// Turn on or off standard HID events from the devices
        /// </summary>
        public void SetStdHIDEventsFromIxmerenDevices(bool hidEvents)
        {
            SdkNative.Ixmeren_SetStdHidEventsFromIxmerenDevices(hidEvents);
        }

        #endregion
        #region devices
        
        /// <summary>
        /// Allocates room for 128 records, lets the SDK fill it, copies each record into a Device
        /// and frees that record's SDK data, and always frees the buffer. Any exception ends the
        /// loop and returns the devices copied so far.
        /// </summary>
        public ReadOnlyCollection<IDevice> GetAllAvailableDevices()
        {
            var result = new List<IDevice>();
            int arraySize = 128;
            var intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Ixmeren_DeviceInfo)) * arraySize);
            try
            {
                // arraySize goes in as the buffer capacity, and its value after this call sets how
                // many records the loop reads. The call's return value is not used.
                SdkNative.Ixmeren_GetAttachedIxmerenDevices(ref arraySize, intPtr);

                // If arraySize is 0 after the call, the loop is skipped and an empty collection is
                // returned.
                if (intPtr != IntPtr.Zero && arraySize > 0)
                {
                    var deviceInfoPtr = intPtr;
                    var structSize = Marshal.SizeOf<Ixmeren_DeviceInfo>();

                    // With arraySize 2, records are read at intPtr and at intPtr + structSize.
                    for (int i = 0; i < arraySize; i++)
                    {
                        var deviceInfoNat = (Ixmeren_DeviceInfo)Marshal.PtrToStructure(deviceInfoPtr, typeof(Ixmeren_DeviceInfo));
                        var device = new Device
                        {
                            DeviceId = deviceInfoNat.DeviceId,
                            ProductId = deviceInfoNat.ProductId,
                            VendorId = deviceInfoNat.VendorId,
                            Name = Marshal.PtrToStringAnsi(deviceInfoNat.DeviceName),
                            ParentInstanceId = Marshal.PtrToStringAnsi(deviceInfoNat.ParentInstanceId),
                            UsbDevicePath = Marshal.PtrToStringAnsi(deviceInfoNat.UsbDevicePath),
                            ErrorStatus = deviceInfoNat.ErrorStatus,
                            IsDongleDevice = deviceInfoNat.IsDongleDevice,
                            DongleName = Marshal.PtrToStringAnsi(deviceInfoNat.DongleName),                            
                            VariantType = Marshal.PtrToStringAnsi(deviceInfoNat.VariantType),
                            SerialNumber = Marshal.PtrToStringAnsi(deviceInfoNat.SerialNumber),
                            IsInFirmwareUpdateMode = deviceInfoNat.IsInFirmwareUpdateMode,
                            DeviceConnectionType = deviceInfoNat.DeviceConnectionType,
                        };

                        result.Add(device);

                        // Freed only after every string above has been copied, in the same order
                        // as DeviceAttachedEvent.
                        SdkNative.Ixmeren_FreeDeviceInfo(deviceInfoNat);

                        if (Environment.Is64BitProcess)
                        {
                            deviceInfoPtr = IntPtr.Add(deviceInfoPtr, structSize);
                        }
                        else
                        {
                            deviceInfoPtr = IntPtr.Add(deviceInfoPtr, structSize);
                        }
                    }
                }
            }
            catch
            {
                //Ignore errors, we'll just return the devices collected so far.
            }
            finally
            {
                // The finally block frees the array block on both the normal and the exception
                // path; Ixmeren_FreeDeviceInfo handles only each record's own data.
                Marshal.FreeHGlobal(intPtr);
            }

            // AsReadOnly wraps the list, so callers cannot add or remove devices from the returned
            // collection.
            return result.AsReadOnly();
        }

        #endregion
        #region Misc

        public string SdkVersion
        {
            get
            {
                // The SDK is queried only while the buffer is empty, with the buffer's capacity of
                // 50 as the size limit; once filled, every later read returns the cached text. If
                // the SDK writes nothing, the next read queries it again.
                if (_version.Length == 0)
                {
                    SdkNative.Ixmeren_GetVersion(_version, _version.Capacity);
                    return _version.ToString();
                }
                return _version.ToString();
            }
        }

        public int GetAttachedIxmerenDeviceNumber()
        {
            // Asks the SDK for a count directly, without building the device list that
            // GetAllAvailableDevices returns.
            return SdkNative.Ixmeren_GetAttachedIxmerenDeviceNumber();
        }

        #endregion
        #region Private methods

        private void SetAppId(string appId)
        {
            SdkNative.Ixmeren_SetAppID(appId);
        }

        /// <summary>
        /// Raises an event on the thread pool, one BeginInvoke per handler, since BeginInvoke
        /// takes a delegate with a single target and throws ArgumentException with several.
        /// </summary>
        private void BeginInvokeEach<TEventArgs>(EventHandler<TEventArgs> handlers, TEventArgs args)
        {
            // GetInvocationList returns the single-target delegates in subscription order. Each
            // one is queued separately, and null callback and state mean nothing here waits for
            // handler results; the loop returns once all handlers are queued.
            foreach (EventHandler<TEventArgs> handler in handlers.GetInvocationList())
            {
                handler.BeginInvoke(this, args, null, null);
            }
        }

        #endregion
    }
}
