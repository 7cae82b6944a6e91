// Creates a database file, writes one project with an adit, a borehole, its design sections and a
// grouting record through the library's accessors, then reads the project back and prints it.
using System;
using System.Globalization;
using IxdaVel.TeltaTor;
using IxdaVel.TeltaTor.Accessors;
using IxdaVel.TeltaTor.Models;
using IxdaVel.TeltaTor.Utils;

// The converters parse with the current culture; the texts below use '.' decimals.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

// The database path is the first command-line argument, or example.db in the working directory
// when none is given.
string path = args.Length > 0 ? args[0] : "example.db";
var controller = new TorvetoDbController();
// ConnectToLocalDb runs only after CreateLocalDb succeeds. If either step fails, result keeps that
// step's message, which is printed, and the program exits with 1.
var result = controller.CreateLocalDb(path);
if (result.Success)
    result = controller.ConnectToLocalDb(path);
if (!result.Success)
{
    Console.WriteLine(result.Message);
    return 1;
}

// Each Add call returns an int that the next entity takes as its ProjectId or ParentId, so the
// project, adit and borehole must be added in this order.
int projectId = new ProjectAccessor().AddProject(new Project { Name = "Demo" });
int aditId = new AditAccessor().AddAdit(new Adit { ProjectId = projectId, Name = "PD1" });
// ParentType Adit makes ParentId the adit's id. StakeConverter turns "0+125.5" into 125.5, just as
// the tests read "1+250" as 1250.
int boreholeId = new BoreholeAccessor().AddBorehole(new TorvetoBorehole
{
    ProjectId = projectId,
    Code = "ZK01",
    Type = BoreholeType.Curtain,
    ParentType = BoreholeParentType.Adit,
    ParentId = aditId,
    Stake = StakeConverter.ParseStake("0+125.5"),
});
// The two dash lists are paired by position into three sections: 2 m at 0.5, 3 m at 0.8 and 5 m at
// 1.0. They get their borehole id before they are saved.
var sections = DesignSectionConverter.ParseSection("2-3-5", "0.5-0.8-1.0");
sections.ForEach(s => s.ParentId = boreholeId);
new DesignSectionAccessor().AddOrUpdateSectionList(sections);
new GroutingRecordAccessor().AddRecord(new GroutingRecord
{
    ParentId = boreholeId, BoreholeCode = "ZK01", SectionName = "1", StartDepth = 0, EndDepth = 2, Pressure = 0.5,
});

// The With... calls pick the related lists that GetProject loads. The output below reads Adits,
// Boreholes, DesignSections and GroutingRecords.
var project = new ProjectAccessor().WithAditsAndDamSections().WithBoreholes().WithDesignSections().WithRecords().GetProject(projectId);
Console.WriteLine($"project {project.Name}: {project.Adits.Count} adit, {project.Boreholes.Count} borehole");
foreach (var borehole in project.Boreholes)
{
    Console.WriteLine($"borehole {borehole.Code} at stake {StakeConverter.ToString(borehole.Stake)}");
    // For these sections this prints "2-3-5" and "0.5-0.8-1", because 1.0 is written as "1".
    Console.WriteLine($"  design sections {DesignSectionConverter.GetSectionLengthString(borehole.DesignSections)} m"
        + $" at {DesignSectionConverter.GetSectionPressureString(borehole.DesignSections)} MPa");
    foreach (var record in borehole.GroutingRecords)
        Console.WriteLine($"  grouting section {record.SectionName}: {record.StartDepth}-{record.EndDepth} m at {record.Pressure} MPa");
}
controller.CloseDbConnection();
return 0;
