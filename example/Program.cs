// A short caller of the library: two tubes, a rename, a gain, a custom signal, the tube list
// saved to a folder and loaded back, and an undo. Usage: dotnet run --project example [folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC;
using EldaTec;

// The first argument, if given, names the output folder; otherwise a subfolder of the temp folder
// is used. CreateDirectory leaves an existing folder as it is.
string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "eldatec-example");
Directory.CreateDirectory(folder);

// The operator is set on the factory before any store or command is created.
EldaTec_Factory.Operator = "example";
ITubeManage manage = EldaTec_Factory.CreateTubeManage();
// Each name in the pattern must match the whole string, because of the anchors at both ends.
manage.RegexTubeName = new Regex("^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$");
manage.TubeSavePath = folder;
manage.TubeLoadManage = EldaTec_Factory.CreateTubeLoadManage();
manage.TubeFileManage = EldaTec_Factory.CreateTubeFileManage();

// The cytometer gets four channels, each with gain 100 and fluorescence on. The same object is
// handed to both add commands below.
CytometerInfo cytometer = new CytometerInfo();
string[] names = { "FSC", "SSC", "FL1", "FL2" };
EnumChannelDefine[] ids = { EnumChannelDefine.CHANNEL_FSC, EnumChannelDefine.CHANNEL_SSC, EnumChannelDefine.CHANNEL_FL1, EnumChannelDefine.CHANNEL_FL2 };
for (int i = 0; i < names.Length; i++)
{
    CytometerChannel channel = new CytometerChannel();
    channel.Channel = new Channel { ChannelID = ids[i], ChannelName = names[i] };
    channel.Gain = 100;
    channel.UseFluorescence = true;
    cytometer.ListChannels.Add(channel);
}
cytometer.WidthChannelName = "FSC";
// Runs only after the channel list and the width channel are complete.
cytometer.UpdateListSignal();

ICommand_AddTube_Name addByName = CommandFactory.CreateAddTube_Name();
addByName.TubeManage = manage;
addByName.CytometerInfo = cytometer;
// Each command gets its own area and height CompensationInfo objects, each built for FL1 and FL2.
addByName.CompensationInfoArea = new CompensationInfo(new List<string> { "FL1", "FL2" });
addByName.CompensationInfoHeight = new CompensationInfo(new List<string> { "FL1", "FL2" });
addByName.TubeName = "Sample A";
addByName.Do();
// Prints the store's current tube as it is after the add.
Console.WriteLine("added tube: " + manage.Current.Name);

ICommand_AddTube add = CommandFactory.CreateAddTube();
add.TubeManage = manage;
add.CytometerInfo = cytometer;
add.CompensationInfoArea = new CompensationInfo(new List<string> { "FL1", "FL2" });
add.CompensationInfoHeight = new CompensationInfo(new List<string> { "FL1", "FL2" });
add.Do();
Console.WriteLine("added tube: " + manage.Current.Name);

// tube keeps the store's current tube after the second add. The rename and custom-signal commands
// get it directly.
ITube tube = manage.Current;
ICommand_ModifyTubeName rename = CommandFactory.CreateModifyTubeName();
rename.Tube = tube;
rename.TubeManage = manage;
rename.TubeName = "Sample B";
rename.Do();
Console.WriteLine("renamed to: " + tube.Name);

// This command is given the store but no tube, and its result is read back from tube.
ICommand_SetGain gain = CommandFactory.CreateSetGain();
gain.TubeManage = manage;
gain.ChannelName = "FL1";
gain.GainAfter = 250;
gain.Do();
Console.WriteLine("FL1 gain: " + tube.CompensationInfoArea.FindGain("FL1"));

ICommand_AddCustomSignal signal = CommandFactory.CreateAddCustomSignal();
signal.Tube = tube;
signal.TubeManage = manage;
signal.SignalName = "Ratio";
signal.Formula = "FL1-A/FL2-A";
signal.Do();
Console.WriteLine("custom signals: " + string.Join(", ", tube.TubeInfo.ListCustomSignal.ConvertAll(s => s.SignalName)));

string listFile = Path.Combine(folder, "tubes.lst");
// File.Create overwrites an existing list file. The using block closes the file before it is read
// back.
using (FileStream stream = File.Create(listFile))
{
    manage.Serialize(new BinaryFormatter(), stream);
}
Console.WriteLine("saved tube list: " + listFile);

// The second store gets the same pattern and folder as the first one, but no load or file
// managers.
ITubeManage loaded = EldaTec_Factory.CreateTubeManage();
loaded.RegexTubeName = manage.RegexTubeName;
loaded.TubeSavePath = folder;
using (FileStream stream = File.OpenRead(listFile))
{
    loaded.Deserialize(new BinaryFormatter(), stream);
}
// Each loaded tube is reached through GetDatabyIndex, in the order the tubes were written.
for (int i = 0; i < loaded.DataCount; i++)
{
    ITube t = loaded.GetDatabyIndex(i);
    Console.WriteLine("loaded tube: " + t.Name + ", channels " + string.Join(" ", t.TubeInfo.CytometerInfo.ListChannels.ConvertAll(c => c.Channel.ChannelName))
        + ", FL1 gain " + t.CompensationInfoArea.FindGain("FL1") + ", custom signals " + t.TubeInfo.ListCustomSignal.Count);
}
// Current may be null after loading, so it is checked before its name is read.
Console.WriteLine("loaded current tube: " + (loaded.Current == null ? "none" : loaded.Current.Name));

// Undo acts on the first store, manage, and not on the loaded copy.
add.Undo();
Console.WriteLine("current tube after undo of the second add: " + manage.Current.Name);
