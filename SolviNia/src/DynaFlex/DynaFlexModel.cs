/*
 * View model of the reader page: it enumerates readers, opens the selected one, lists its loaded
 * key slots and drives key loading plus firmware, image and EMV configuration updates through one
 * RCDevice. Each command opens a ProgressModal held in the shared ProgressDialog field and starts
 * its work: some run synchronously, others on RCDevice tasks or delayed pool-thread continuations.
 * Results are posted back through the application dispatcher. Every device call uses
 * _deviceList[_selectedDevice], so DeviceList must be filled and a reader opened before the key
 * and update commands run. After a reader opens or a key loads, getOIDValue re-reads the
 * loaded-key map and rebuilds LoadedKeyList.
 */
using SolviNia.Common;
using SolviNia.UtilControl;
using MTUSDKNET;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using ModernWpf.Controls;
using System;
using System.IO;
using System.Linq;
using static SolviNia.Common.RCServiceMessages;
using static SolviNia.Device.RCDevice;
using ContentDialog = ModernWpf.Controls.ContentDialog;
using SolviNia.Device;
using Newtonsoft.Json;

namespace SolviNia.DynaFlex
{
    class DynaFlexModel : INotifyPropertyChanged
    {
        private const string BLACK_LIST_KEY = "9070050";
        /// <summary>
        /// Null until the background enumeration started by the constructor returns; the commands
        /// index it directly.
        /// </summary>
        List<IDevice> _deviceList;
        /// <summary>
        /// Index into _deviceList used by every device call; each command reads it when it runs, so
        /// it is not fixed at open time.
        /// </summary>
        int _selectedDevice = 0;
        /// <summary>
        /// Indexes _keyList.keys; UpdateKey pairs it with _selectedLoadedKey, which indexes
        /// _loadedKeyList.
        /// </summary>
        int _selectedKey = 0;
        int _selectedLoadedKey = 0;
        /// <summary>
        /// Shared by all commands: each command replaces it, and every callback casts it to
        /// ProgressModal and acts on whichever dialog is current when the callback runs.
        /// </summary>
        ContentDialog ProgressDialog;
        RCDeviceDiscoverInfo _DeviceInfo = null;
        /// <summary>
        /// Key list from the key service, replaced each time RCServiceClient raises KeyUpdated.
        /// </summary>
        RSKeyInfo _keyList = null;
        /// <summary>
        /// Slots built by getOIDValue; set to null when an open returns no reader information.
        /// </summary>
        List<RCMMSKeyInfo> _loadedKeyList = null;

        bool _deviceOpened = false;
        /// <summary>
        /// One RCDevice for all commands; it keeps no per-reader fields, and each call names its
        /// IDevice.
        /// </summary>
        RCDevice _deviceManager = new RCDevice();
        ICommand _UpdateActiveSlot;
        ICommand _UpdateImageSlot;
        ICommand _UpdateFW;
        ICommand _UpdateEMVFile;
        ICommand _BrowseIMGFile;
        ICommand _BrowseFWFile;
        ICommand _BrowseEMVFile;
        ICommand _CloseDeviceCommand;
        ICommand _UpdateKey;
        ICommand _RescanDeviceCommand;
        ICommand _OpenDeviceCommand;
        ICommand _UpdateKeyCommand;
        string _IMGFilePath;
        string _FWFilePath;
        string _EMVFilePath;
        

        /// <summary>
        /// Lookup from a 16-bit key id to a short label; an id not listed throws
        /// KeyNotFoundException through the indexer.
        /// </summary>
        Dictionary<ushort, string> KeyIdLabels = new Dictionary<ushort, string>()
        {
            //commonKeyLabel
            { 0x1000, "TMPTK" },
            { 0x1001, "MTK" },
            { 0x1002, "DEVTK" },
            { 0x1003, "FINTK" },
            { 0x1021, "PRODTK" },
            { 0x1022, "MFGTK" },
            { 0x1081, "MKIFTK" },
            { 0x1091, "AKIFTK" },

            //ReaderKeyLabel
            { 0x1101, "FREQMK" },
            { 0x1102, "MREQMK" },
            { 0x1111, "MFRQMK" },
            { 0x1121, "ARQ1MK" },
            { 0x1122, "ARQ2MK" },

            //MSAuth and PESKey
            { 0x2000, "DUPTM0" },
            { 0x2001, "DUPTM1" },
            { 0x2002, "DUPTM2" },
            { 0x2003, "DUPTM3" },
            { 0x2004, "DUPTM4" },
            { 0x2005, "DUPTM5" },
            { 0x2006, "DUPTM6" },
            { 0x2007, "DUPTM7" },
            { 0x2008, "DUPTM8" },
            { 0x2009, "DUPTM9" },
            { 0x200A, "DUPTMA" },
            { 0x200B, "DUPTMB" },
            { 0x200C, "DUPTMC" },
            { 0x200D, "DUPTMD" },
            { 0x200E, "DUPTME" },
            { 0x200F, "DUPTMF" },
        };

        /// <summary>
        /// Index i of this list goes to UpdateImage, which sends slot i + 1, so index 0 ("Slot 1")
        /// writes slot 1. A new list is built on each read.
        /// </summary>
        public List<string> ImageSlots => new List<string>()
        {
            "Slot 1",
            "Slot 2",
            "Slot 3",
            "Slot 4"
        };
        public int ImageSlotsIndex { get; set; } = 0;
        /// <summary>
        /// Unlike ImageSlots, ActiveImageSlotsIndex goes to the reader unchanged, so index 0
        /// selects slot 0, the reader's own image, and index 4 selects slot 4.
        /// </summary>
        public List<string> ActiveImageSlots => new List<string>()
        {
            "Slot 0",
            "Slot 1",
            "Slot 2",
            "Slot 3",
            "Slot 4"
        };
        public int ActiveImageSlotsIndex { get; set; } = 0;

        /// <summary>
        /// Private backing for ShouldEnableKeyUpdate; starts true.
        /// </summary>
        bool _shouldEndableKeyUpdate { get; set; } = true;

        public RCDeviceDiscoverInfo DeviceInfo
        {
            get
            {
                return _DeviceInfo;
            }
            set
            {
                _DeviceInfo = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Set by the connection callback passed to OpenDevice, on whatever thread the reader SDK
        /// raises it.
        /// </summary>
        public bool DeviceOpened
        {
            set
            {
                _deviceOpened = value;
                NotifyPropertyChanged();
            }

            get
            {
                return _deviceOpened;
            }
        }


        /// <summary>
        /// Enumeration runs on a pool thread, so DeviceList stays null until that task returns.
        /// </summary>
        public DynaFlexModel()
        {
            // The event argument is the new RSKeyInfo; storing it through KeyList raises
            // PropertyChanged for the bindings.
            RCServiceClient.KeyUpdated += (s, e) => KeyList = e ;
            //Populate List of DynaFlex Devices
            Task.Factory.StartNew(() =>
            {
                DeviceList = _deviceManager.GetDeviceList();
            });
        }

        /// <summary>
        /// Retrieve the Loaded Keys and populate the GUI
        /// </summary>
        /// <param name="oidValue"></param>
        private List<RCMMSKeyInfo> GetLoadedKeysSlot(byte[] oidValue)
        {
            List<RCMMSKeyInfo> keyList = new List<RCMMSKeyInfo>();

            // Only a 4-byte value is read; any other value, null included, gives an empty list and
            // leaves ShouldEnableKeyUpdate unchanged.
            if (oidValue != null && oidValue.Length == 4)
            {
                // Only the last two bytes form the map, high byte first: bytes {xx, xx, 0x01,
                // 0x02} give 0x0102, and the first two bytes are ignored.
                KEY_MAP map = (KEY_MAP)(oidValue[3] + ((oidValue[2]) << 8));
                ShouldEnableKeyUpdate = true;
                // Each KEY_MAP member whose bits are all set in map adds one slot, named by the
                // member's Description text, or by its name when it has none.
                foreach (KEY_MAP flagEnum in Enum.GetValues(typeof(KEY_MAP)))
                {
                    if ((map & flagEnum) == flagEnum)
                    {
                        var name = TelsaLioUtils.GetDescription(flagEnum);
                        // One synchronous reader round trip per matching slot, on the caller's
                        // thread.
                        keyList.Add(_deviceManager.GetKeySlotInfo(_deviceList[_selectedDevice], name));
                    }
                }
            }

            return keyList;
        }


        /// <summary>
        /// Update the device with currently selected Active Image Slot
        /// </summary>
        public ICommand UpdateActiveSlot
        {
            get
            {
                if (_UpdateActiveSlot == null)
                    _UpdateActiveSlot = new RCCommandInterfaceImplementation(p =>
                    {
                        // The dialog is shown without being awaited; UpdateActiveImageSlot then
                        // runs synchronously on the thread that executes the command.
                        ProgressDialog = new ProgressModal("Sending image...Please Wait", ProgressModal.ProgressType.Progress);
                        ProgressDialog.Title = "";
                        ProgressDialog.ShowAsync();
                        // Only the reader's yes or no comes back; the reason for a refusal is not
                        // kept.
                        var updateActiveSlotResult = _deviceManager.UpdateActiveImageSlot(_deviceList[_selectedDevice],ActiveImageSlotsIndex);
                        // The posted lambda is async void, so its await hands the dispatcher back
                        // while the reset prompt is open.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (async() =>
                            {
                                if (!updateActiveSlotResult)
                                {
                                    ((ProgressModal)ProgressDialog).SetProgressResult("Default image change failed", false);
                                    ProgressDialog.CloseButtonText = "Close";
                                    return;
                                }
                                ProgressDialog.Hide();

                                // Prompt the user to restart the device
                                ContentDialog dialog = new ContentDialog();
                                dialog.Content = "Default image change successfully, but will not take effect until device is reset, reset now?";
                                dialog.PrimaryButtonText = "Yes";
                                dialog.CloseButtonText= "No";
                                var dialogResult = await dialog.ShowAsync();
                                // Only the primary button resets the reader; the new default image
                                // appears only after that reset.
                                if (dialogResult == ContentDialogResult.Primary)
                                {
                                    // Restart DynaFlex if user agrees
                                    _deviceManager.ResetDevice(_deviceList[_selectedDevice]);
                                }

                            })
                        );

                    });
                return _UpdateActiveSlot;
            }
        }
        /// <summary>
        /// Update the device with currently selected Image Slot and Image File Path
        /// </summary>
        public ICommand UpdateImageSlot
        {
            get
            {
                if (_UpdateImageSlot == null)
                    _UpdateImageSlot = new RCCommandInterfaceImplementation(p =>
                    {
                        ProgressDialog = new ProgressModal("Sending image...Please Wait", ProgressModal.ProgressType.Progress);
                        ProgressDialog.Title = "";
                        ProgressDialog.ShowAsync();
                        // The Task from UpdateImage is not awaited. Both callbacks run on a pool
                        // thread, so each posts its dialog update through the dispatcher. A file
                        // that cannot be read ends with a false result, shown here as unsuccessful
                        // without its reason.
                        _deviceManager.UpdateImage(_deviceList[_selectedDevice], IMGFilePath, ImageSlotsIndex, (c) =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                ((ProgressModal)ProgressDialog).SetProgressResult("Image sent " + (c.result ? "successfully" : "unsuccessful"), c.result);
                                ProgressDialog.CloseButtonText = "Close";
                            })
                            );
                        }, (prg) =>
                        {
                            // prg is both shown in the text and passed as the progress value.
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                ((ProgressModal)ProgressDialog).SetMessageText(String.Format("Sending image: {0}", prg), prg);
                            })
                            );
                        });
                    });
                return _UpdateImageSlot;
            }
        }
        /// <summary>
        /// Update the device with currently Firmware Path
        /// </summary>
        public ICommand UpdateFW
        {
            get
            {
                if (_UpdateFW == null)
                    _UpdateFW = new RCCommandInterfaceImplementation(p =>
                    {
                        ProgressDialog = new ProgressModal("Start firmware update...Please Wait", ProgressModal.ProgressType.Progress);
                        ProgressDialog.Title = "";
                        ProgressDialog.ShowAsync();
                        // Same flow as UpdateImageSlot but with the firmware command; FWFilePath
                        // is read once, when the command runs.
                        _deviceManager.UpdateFW(_deviceList[_selectedDevice], FWFilePath, (c) =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                ((ProgressModal)ProgressDialog).SetProgressResult("Firmware updated " + (c.result ? "successfully" : "unsuccessful"), c.result);
                                ProgressDialog.CloseButtonText = "Close";
                            })
                            );
                        }, (prg) =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                ((ProgressModal)ProgressDialog).SetMessageText(String.Format("Please wait, sending firmware: {0}", prg), prg);
                            })
                            );
                        });
                    });
                return _UpdateFW;
            }
        }
        /// <summary>
        /// Update device multiple OIDs with currently selected EMV File
        /// </summary>
        public ICommand UpdateEMVFile
        {
            get
            {
                if (_UpdateEMVFile == null)
                    _UpdateEMVFile = new RCCommandInterfaceImplementation(p =>
                    {
                        ProgressDialog = new ProgressModal("Start updating file...Please Wait", ProgressModal.ProgressType.Progress);
                        ProgressDialog.Title = "";
                        ProgressDialog.ShowAsync();
                        // The work runs in a continuation of a 10 ms delay on a pool thread. The
                        // async lambda makes ContinueWith return a nested task that nothing
                        // awaits, so each failure is handled by the catch inside.
                        Task.Delay(10).ContinueWith(async t=>
                        {
                            try
                            {
                                bool success = false;
                                // The whole spreadsheet goes to the key service as Base64; the
                                // service converts it into one or more reader configuration
                                // binaries.
                                var file64 = Util.GetBase64FromFile(EMVFilePath);

                                // Only a .xlsx extension, in any case, counts as non-legacy; any
                                // other extension, .xls included, is sent as legacy Excel.
                                var response = RCServiceClient.covertFile(new RSXLConverter
                                {
                                    fileBase64 = file64,
                                    isLegacyExcel = Path.GetExtension(EMVFilePath).ToLowerInvariant() == ".xlsx" ? false : true,
                                    protocol = "MMS"
                                }     
                                );

                                if (response != null) 
                                {
                                    // Files are sent one at a time in the order the service
                                    // returns them, each awaited before the next starts.
                                    foreach (var fileData in response.bins)
                                    {
                                        await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                        {
                                            ((ProgressModal)ProgressDialog).SetMessageText("Updating file " + fileData.configId, 0);
                                        })
                                        );
                                        // The result callback runs inside RCDevice's Task.Run, so
                                        // throwing on failure faults that task; the await
                                        // rethrows, the loop stops, and the catch below shows the
                                        // message.
                                        await _deviceManager.UpdateEMVFile(_deviceList[_selectedDevice], fileData.configId, (byte[])fileData.config, (c) =>
                                        {

                                            success = c.result;
                                            if (!success)
                                            {                                                
                                                throw new Exception("File " + fileData.configId + " failed to load");
                                            }

                                        }, (prg) =>
                                        {
                                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                            {
                                                ((ProgressModal)ProgressDialog).SetMessageText(String.Format("Updating progress: {0}", prg), prg);
                                            })
                                            );

                                        });
                                    }
                                    
                                    // Reached only when every file reported success.
                                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        ((ProgressModal)ProgressDialog).SetProgressResult("File updated successfully", true);
                                        ProgressDialog.CloseButtonText = "Close";
                                    })
                                    );
                                }
                                else
                                    throw new Exception("The service returned no files");

                            }
                            catch (Exception ex)
                            {
                                // An RSException shows its ErrorMessage and any other exception
                                // its Message. A reader that refuses GetDeviceInfo also ends here,
                                // because that refusal arrives through the same result callback.
                                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    ((ProgressModal)ProgressDialog).SetProgressResult("File update failed with message\r\n" + (ex is RSException rs ? rs.ErrorMessage : ex.Message), false);
                                    ProgressDialog.CloseButtonText = "Close";
                                })
                                );
                            }

                        });
                    });
                return _UpdateEMVFile;
            }
        }

        public string IMGFilePath
        {
            get
            {
                return _IMGFilePath;
            }
            set
            {
                _IMGFilePath = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Browse the local machine for the IMAGE File update path
        /// </summary>
        public ICommand BrowseIMGFile
        {
            get
            {
                if (_BrowseIMGFile == null)
                    _BrowseIMGFile = new RCCommandInterfaceImplementation(p =>
                    {
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.RestoreDirectory = true;
                        // ShowDialog returns bool?, so only an explicit true changes the path;
                        // cancelling keeps the old path.
                        if (fileDialog.ShowDialog() == true)
                        {
                            IMGFilePath = fileDialog.FileName;
                        }
                    });
                return _BrowseIMGFile;
            }
        }
        /// <summary>
        /// Browse the local machine for the firmware file update path
        /// </summary>
        public ICommand BrowseFWFile
        {
            get
            {
                if (_BrowseFWFile == null)
                    _BrowseFWFile = new RCCommandInterfaceImplementation(p =>
                    {
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.RestoreDirectory = true;
                        // Only .bin files are offered; the image and EMV dialogs set no filter.
                        fileDialog.Filter = "bin files (*.bin)|*.bin";
                        if (fileDialog.ShowDialog() == true)
                        {
                            FWFilePath = fileDialog.FileName;
                        }
                    });
                return _BrowseFWFile;
            }
        }

        /// <summary>
        /// Browse Local Machine for EMV File
        /// </summary>
        public ICommand BrowseEMVFile
        {
            get
            {
                if (_BrowseEMVFile == null)
                    _BrowseEMVFile = new RCCommandInterfaceImplementation(p =>
                    {
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.RestoreDirectory = true;
                        if (fileDialog.ShowDialog() == true)
                        {
                            EMVFilePath = fileDialog.FileName;
                        }
                    });
                return _BrowseEMVFile;
            }
        }


        /// <summary>
        /// Get the Current EMV File Path
        /// </summary>
        public string EMVFilePath
        {
            get
            {
                return _EMVFilePath;
            }
            set
            {
                _EMVFilePath = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Close the device connection
        /// </summary>
        public ICommand CloseDeviceCommand
        {
            get
            {
                if (_CloseDeviceCommand == null)
                    _CloseDeviceCommand = new RCCommandInterfaceImplementation(p =>
                    {
                        // DeviceOpened is left to the connection callback given to OpenDevice;
                        // this command does not set it.
                        _deviceManager.CloseDevice(_deviceList[_selectedDevice]);
                    });
                return _CloseDeviceCommand;
            }
        }

        /// <summary>
        /// getOIDValue may assign this from the dispatcher or from a pool thread.
        /// </summary>
        public List<RCMMSKeyInfo> LoadedKeyList
        {
            get
            {
                return _loadedKeyList;
            }
            set
            {
                _loadedKeyList = value;
                NotifyPropertyChanged();
            }
        }
        public int SelectedLoadedKeyList
        {
            get
            {
                return _selectedLoadedKey;
            }
            set
            {
                _selectedLoadedKey = value;
                NotifyPropertyChanged();
            }
        }

        public RSKeyInfo KeyList
        {
            get
            {
                return _keyList;
            }
            set
            {
                _keyList = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Unlike the other selections, this setter does not raise PropertyChanged.
        /// </summary>
        public int SelectedKey
        {
            get
            {
                return _selectedKey;
            }
            set
            {
                _selectedKey = value;
            }
        }
        /// <summary>
        /// Update the device with currently selected key slot and list of avaliable keys
        /// </summary>
        public ICommand UpdateKey
        {
            get
            {
                if (_UpdateKey == null)
                    _UpdateKey = new RCCommandInterfaceImplementation(p =>
                    {
                        ProgressDialog = new ProgressModal("Updating key...Please Wait", ProgressModal.ProgressType.Progress);
                        ProgressDialog.Title = "";
                        ProgressDialog.ShowAsync();
                        // The load runs in a continuation of a 100 ms delay, on a pool thread.
                        Task.Delay(100).ContinueWith(t =>
                        {                            
                            // Uses the ksi of the selected service key together with the slot and
                            // KSN of the selected loaded key. A null list or an out-of-range index
                            // throws here and is shown by the catch. RSException is caught inside
                            // RCDevice.UpdateKey and arrives as a false result.
                            try
                            {
                                //Update key based on Object ID from selected device, key slot and key ksi
                                _deviceManager.UpdateKey(_deviceList[_selectedDevice], _keyList.keys[_selectedKey].ksi, _loadedKeyList[_selectedLoadedKey], (k) =>
                                {
                                    // The callback runs synchronously inside UpdateKey on this
                                    // pool thread; on success the slots are re-read before the
                                    // success message is posted.
                                    if (k.result)
                                    {
                                        // Talks to the reader from this pool thread and replaces
                                        // LoadedKeyList.
                                        getOIDValue();
                                    }
                                    else
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                        {
                                            ((ProgressModal)ProgressDialog).SetProgressResult("Key update failed with message\r\n\r\n" + k.error, false);
                                            ProgressDialog.CloseButtonText = "Close";
                                        })
                                        );
                                        return;
                                    }
                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        ((ProgressModal)ProgressDialog).SetProgressResult("Key updated " + (k.result ? "successfully" : "unsuccessful\r\n" + k.error), k.result);
                                        ProgressDialog.CloseButtonText = "Close";
                                    })
                                    );
                                });
                            }
                            catch (Exception ex)
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                {
                                    ((ProgressModal)ProgressDialog).SetProgressResult("Key update failed with message\r\n\r\n" + ex.Message, false);
                                    ProgressDialog.CloseButtonText = "Close";
                                })
                                );
                            }
                        });
                    });
                return _UpdateKey;
            }
        }

        public bool ShouldEnableKeyUpdate
        {
            get
            {
                return _shouldEndableKeyUpdate;
            }
            set
            {
                _shouldEndableKeyUpdate = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds LoadedKeyList from the reader's loaded-key reply. GetKeysLoadedInfo returns
        /// that reply as hex text, MTParser turns the text back into bytes, and the SDK parses the
        /// bytes into a message and then a payload.
        /// </summary>
        private void getOIDValue()
        {
            //Get updated key slot info from device after key is updated
            var response = _deviceManager.GetKeysLoadedInfo(_deviceList[_selectedDevice]);
            var responseBytes = FENLAFEN.MTParser.getByteArrayFromHexString(response.Data.StringValue);
            var message = MessageParser.GetMessage(responseBytes);
            var mmsResponse = new MMSResponse(message);
            var responsePayload = MessageParser.GetResponsePayload(mmsResponse.getPayload());
            // A null payload leaves LoadedKeyList as it was.
            if (responsePayload != null)
            {
                // Tag 89 holds nested TLV data. The path walks E3 and three E1 tags down to C2,
                // whose value GetLoadedKeysSlot reads as the key map.
                var oid89 = responsePayload.getParamValue("89");
                var C2 = Util.GetTLV(oid89, "E3.E1.E1.E1.C2");
                LoadedKeyList = GetLoadedKeysSlot(C2);
                // The selection goes back to 0 after 100 ms on a pool thread, once the new list
                // has been raised.
                Task.Delay(100).ContinueWith(t =>
                {
                    SelectedLoadedKeyList = 0;
                });
            }
        }

        /// <summary>
        /// Re-enumerate the device list
        /// </summary>
        public ICommand RescanDeviceCommand
        {
            get
            {
                if (_RescanDeviceCommand == null)
                    _RescanDeviceCommand = new RCCommandInterfaceImplementation(p =>
                    {
                        // Enumeration runs on a pool thread; the selection goes back to 0 100 ms
                        // after the new list is set.
                        Task.Factory.StartNew(() =>
                        {
                            DeviceList = _deviceManager.GetDeviceList();

                            Task.Delay(100).ContinueWith(t =>
                            {
                                SelectedDevice = 0;
                            });
                        });
                    });
                return _RescanDeviceCommand;
            }
        }

        /// <summary>
        /// Open the currently selected device from the list and get device information
        /// </summary>
        public ICommand OpenDeviceCommand
        {
            get
            {
                if (_OpenDeviceCommand == null)
                    _OpenDeviceCommand = new RCCommandInterfaceImplementation(p =>
                    {
                        //If there is no devices to open, do nothing
                        if (_deviceManager.GetDeviceList().Count == 0)
                        { 
                            //Add empty list to prevent null reference error
                            DeviceList = _deviceManager.GetDeviceList();

                            // The alert is an Alert-type ProgressModal dismissed with its primary
                            // button; the command returns without opening anything.
                            ProgressDialog = new ProgressModal("Reader Configuration did not detect any device, please make sure device is plugged in.", ProgressModal.ProgressType.Alert) ;
                            ProgressDialog.Title = "";
                            ProgressDialog.PrimaryButtonText = "Okay";
                            ProgressDialog.ShowAsync();
                            return; 
                        }

                        //Normal function - open device
                        ProgressDialog = new ProgressModal("Connecting...Please Wait", ProgressModal.ProgressType.Progress);
                        ProgressDialog.Title = "";
                        ProgressDialog.ShowAsync();
                        // OpenDevice opens the reader and calls the first callback synchronously,
                        // with the reader's information or with null when Open fails. Only
                        // exceptions thrown on this thread reach the catch.
                        try
                        {
                            _deviceManager.OpenDevice(DeviceList[SelectedDevice], (k) =>
                            {
                                // With reader information, the key slots are read on the
                                // dispatcher before the dialog hides; without it, the slot list is
                                // cleared.
                                if (k != null)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        getOIDValue();
                                        ProgressDialog.Hide();
                                    })
                                    );
                                }
                                else 
                                {
                                    LoadedKeyList = null;
                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => ProgressDialog.Hide()));
                                }
                                // Set in both branches, so an open that returns no information
                                // clears DeviceInfo.
                                DeviceInfo = k;
                            }
                            ,(o)=>
                            {
                                // Connection callback: when the connection drops, the list is
                                // re-read and the selection goes back to 0 after 600 ms.
                                DeviceOpened = o;
                                if(!DeviceOpened)
                                {
                                    DeviceList = _deviceManager.GetDeviceList();

                                    Task.Delay(600).ContinueWith(t =>
                                    {
                                        SelectedDevice = 0;
                                    });
                                }
                            });
                        }
                        catch (Exception ex) {
                            ((ProgressModal)ProgressDialog).SetProgressResult("Connection failed with message\r\n" + ex.Message, false);
                            ProgressDialog.CloseButtonText = "Close";
                        }
                        

                    });
                return _OpenDeviceCommand;
            }
        }


        /// <summary>
        /// Display user advisory message prior to key loading. This method does not load keys  
        /// </summary>
        public ICommand UpdateKeyCommand
        {
            get
            {
                if (_UpdateKeyCommand == null)
                    _UpdateKeyCommand = new RCCommandInterfaceImplementation(p =>
                    {
                        // This command only shows the advisory; the UpdateKey command does the
                        // loading.
                        ProgressDialog = new ProgressModal("Loading a key replaces the key in the selected slot. Keep the reader connected until the update ends.", ProgressModal.ProgressType.Alert);
                        ProgressDialog.PrimaryButtonText = "Okay";
                        ProgressDialog.Title = "";
                        ProgressDialog.ShowAsync();
                    });
                return _UpdateKeyCommand;
            }
        }

        /// <summary>
        /// Get currently selected firmware file path
        /// </summary>
        public string FWFilePath
        {
            get
            {
                return _FWFilePath;
            }
            set
            {
                _FWFilePath = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Get list of avaliable readers
        /// </summary>
        public List<IDevice> DeviceList
        {
            get
            {
                return _deviceList;
            }
            set
            {
                _deviceList = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Get currently selected reader index
        /// </summary>
        public int SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                _selectedDevice = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Property Changed Delegate Event for Critical Data Path
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// General Helper Method to Make DynaFlex Model PropertyChangedEvent
        /// </summary>
        /// <param name="propName"></param>
        private void NotifyPropertyChanged([CallerMemberName] string propName = "")
        {
            // CallerMemberName fills propName with the calling property's name. The event is
            // raised on whichever thread runs the setter, pool threads included.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
