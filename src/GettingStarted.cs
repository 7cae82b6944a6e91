/*
 * Exercises the data layer by calling its public API in sequence. A database controller creates,
 * opens and closes a local database file. Then one accessor each for projects, boreholes, grouting
 * records and geophysical records runs queries, existence checks, inserts, updates and deletes.
 * Every accessor method builds its own fresh accessor and overwrites one local result variable
 * with each call. Its async twin awaits the matching Async calls one at a time. Optional With...
 * calls are chained in front of a query, and WithCancellationToken is chained in front of a write.
 * The last method bypasses the accessors and queries the EF Core context directly.
 */
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using IxdaVel.TeltaTor.Accessors;

namespace IxdaVel.TeltaTor
{
    /// <summary>
    /// Holds only private instance methods and no fields, so the methods share no state and each
    /// can be read on its own.
    /// </summary>
    class GettingStarted
    {
        /// <summary>
        /// Runs the controller lifecycle in a fixed order: create the file, connect to it, close
        /// the connection, and only then attach the two event handlers and read HasDbConnection.
        /// </summary>
        private void DbController()
        {
            // 创建一个数据库控制器
            TorvetoDbController controller = new TorvetoDbController();

            // 创建数据库文件
            string filePath = @"the-file-path-of-database";
            // Create and connect receive the same path, so the database created here is the one
            // connected to on the next call; both return a TorvetoDbConnectionResult, which is
            // stored and not inspected.
            TorvetoDbConnectionResult createResult = controller.CreateLocalDb(filePath);

            // 连接已创建的数据库
            TorvetoDbConnectionResult connectResult = controller.ConnectToLocalDb(filePath);

            // 关闭数据库连接
            controller.CloseDbConnection();

            // 添加数据库连接事件
            controller.ConnectToLocalDbEvent += () =>
            {
            };
            // The handlers are attached after CloseDbConnection has already run, and both lambdas
            // have empty bodies.
            controller.CloseDbEvent += () =>
            {
            };

            // 检查连接状态
            bool isConnecting = controller.HasDbConnection;
        }

        /// <summary>
        /// Covers every synchronous ProjectAccessor call on one instance. The null-argument calls
        /// and the duplicate-name additions sit near the end, after the plain add, update and
        /// remove.
        /// </summary>
        private void ProjectAccessor()
        {
            // 创建一个工程访问器
            ProjectAccessor accessor = new ProjectAccessor();

            // 使用访问器的方法查询
            var projects = accessor.GetAllProjects();
            // The With... call's return value is what GetAllProjects is invoked on, and the result
            // replaces the previous list in the same variable.
            projects = accessor.WithAditsAndDamSections().GetAllProjects();
            projects = accessor.WithBoreholes().GetAllProjects();
            // The two With... calls can be chained together, the pattern the combined filter below
            // repeats.
            projects = accessor.WithAditsAndDamSections().WithBoreholes().GetAllProjects();
            projects = accessor.GetProjects(p => p.Id <= 2);
            // For a project named "测试项目A" the filter is true, because that string is five UTF-16
            // characters long and five is greater than four.
            projects = accessor.GetProjects(p => p.Name.Length > 4);

            // Both conditions must hold. A project with Id 2 named "测试项目A" passes, while Id 3 with
            // the same name fails on the Id test.
            projects = accessor.WithAditsAndDamSections().WithBoreholes().GetProjects(p => p.Id <= 2 && p.Name.Length > 4);

            // GetProject is called with an int, a string and a predicate. The three overloads are
            // picked at compile time by argument type.
            var project = accessor.GetProject(1);
            project = accessor.GetProject("测试项目A");
            project = accessor.GetProject(p => p.Id == 1);
            project = accessor.WithAditsAndDamSections().WithBoreholes().GetProject(p => p.Name == "测试项目A");

            // 检查工程是否存在
            var projectExists = accessor.HasProject(1);
            projectExists = accessor.HasProject("测试项目A");
            // The same check is passed two names at once. Which combination counts as a match is
            // decided inside HasProject.
            projectExists = accessor.HasProject("测试项目A", "测试项目B");
            projectExists = accessor.HasProject(p => p.Id == 2);

            // 增加工程
            var addedProject = new Project
            {
                Name = "测试项目C",
            };
            // The returned int is kept as projectId and is overwritten by the later AddProject
            // calls.
            int projectId = accessor.AddProject(addedProject);
            // "测试项目C" appears here as well as in addedProject above. This list therefore adds that
            // name a second time, next to "测试项目D".
            var addedProjectList = new System.Collections.Generic.List<Project>
            {
                 new Project
                 {
                     Name = "测试项目C"
                 },
                 new Project
                 {
                     Name = "测试项目D"
                 }
            };
            // AddProjectList returns one result for the whole list, which is kept in
            // projectIdList.
            var projectIdList = accessor.AddProjectList(addedProjectList);

            // 修改工程
            var newProject = new Project
            {
                Name = "测试项目E",
            };
            // The update passes an id and a separate Project object, not a project loaded from the
            // accessor. newProject has no Id set.
            accessor.UpdateProject(1, newProject);

            // 删除工程
            accessor.RemoveProject(1);

            // 测试空引用
            projects = accessor.GetProjects(null);
            // These three calls hand null straight to the accessor: as the filter, as the project
            // to add, and as the replacement project.
            projectId = accessor.AddProject(null);
            // This runs after RemoveProject(1) above, so it targets an id that was just removed.
            accessor.UpdateProject(1, null);

            // 测试唯一性检查
            var uniqueProject = new Project
            {
                Name = "测试项目A",
            };

            // 已在 accessor.AddProject(addedProject); 中执行了检查

            projectId = accessor.AddProject(uniqueProject);

            // 修改时指向自己不会有问题
            accessor.UpdateProject(1, uniqueProject);
            // The same uniqueProject instance, named "测试项目A", is passed for id 1 and then for id
            // 2.
            accessor.UpdateProject(2, uniqueProject);

            // The name of this project is also passed as the first argument of the HasProject
            // check below, paired with "测试项目A".
            var anotherProject = new Project
            {
                Name = "测试项目B"
            };

            // 仅判断值则方法会继续执行
            if (accessor.HasProject(anotherProject.Name, "测试项目A"))
            {
                // This update runs only when HasProject returns true for the two names. If it
                // returns false, the method ends without updating.
                accessor.UpdateProject(1, anotherProject);
            }
        }

        /// <summary>
        /// Being async void, the method gives its caller nothing to await. Inside it, every call is
        /// awaited before the next one starts, so the calls never overlap.
        /// </summary>
        private async void ProjectAccessorAsync()
        {
            // 创建一个工程访问器
            ProjectAccessor accessor = new ProjectAccessor();

            // 使用访问器的方法查询
            var projects = await accessor.GetAllProjectsAsync();
            // This is the async form of the combined With... chain in the synchronous version. The
            // awaited list replaces the one fetched just before.
            projects = await accessor.WithAditsAndDamSections().WithBoreholes().GetAllProjectsAsync();
            projects = await accessor.GetProjectsAsync(p => p.Id <= 2);

            var project = await accessor.GetProjectAsync(1);
            project = await accessor.GetProjectAsync("测试项目A");
            project = await accessor.GetProjectAsync(p => p.Id == 1);

            // 检查工程是否存在
            var hasProject = await accessor.HasProjectAsync(1);
            hasProject = await accessor.HasProjectAsync("测试项目A");
            // Both name arguments are the same string here, unlike the synchronous version, which
            // passes "测试项目A" and "测试项目B".
            hasProject = await accessor.HasProjectAsync("测试项目A", "测试项目A");
            hasProject = await accessor.HasProjectAsync(p => p.Id == 1);

            // 增加工程
            var addedProject = new Project
            {
                Name = "测试项目A",
            };
            // This adds a project named "测试项目A", the same name the existence checks just above
            // look for.
            int projectId = await accessor.AddProjectAsync(addedProject);
            var addedProjectList = new System.Collections.Generic.List<Project>
            {
                 new Project
                 {
                     Name = "测试项目C"
                 },
                 new Project
                 {
                     Name = "测试项目D"
                 }
            };
            // The list is built from two new Project instances, so each entry is a separate
            // object.
            var projectIdList = await accessor.AddProjectListAsync(addedProjectList);

            // 修改工程
            var newProject = new Project
            {
                Name = "测试项目E",
            };
            // The update and the remove both use id 1, so the update runs before that id is
            // removed.
            await accessor.UpdateProjectAsync(1, newProject);

            // 删除工程
            await accessor.RemoveProjectAsync(1);

            // 支持撤销异步操作
            var tokenSource = new System.Threading.CancellationTokenSource();
            // Only the token is handed on. The source stays in a local variable, and Cancel is not
            // called on it in this method.
            var token = tokenSource.Token;
            // WithCancellationToken is chained before AddProjectAsync, so this token goes along
            // with this one call.
            projectId = await accessor.WithCancellationToken(token).AddProjectAsync(new Project { Name = "测试项目F" });
        }

        /// <summary>
        /// Mirrors the project walkthrough for boreholes and adds range queries. The one
        /// TorvetoBorehole object built below is reused for the single add, the list add and the
        /// update.
        /// </summary>
        private void BoreholeAccessor()
        {
            // 创建一个钻孔访问器
            BoreholeAccessor accessor = new BoreholeAccessor();

            // 使用访问器的方法查询
            var boreholes = accessor.GetAllBoreholes();
            // Four With... calls are chained in front of GetAllBoreholes. The same chain is used
            // again for GetBorehole below.
            boreholes = accessor.WithProject().WithSections().WithRecords().WithGeophysics().GetAllBoreholes();

            // These three calls each take the single argument 1 and differ only in the method
            // called.
            boreholes = accessor.GetBoreholesOfProject(1);
            boreholes = accessor.GetBoreholesOfAdit(1);
            boreholes = accessor.GetBoreholesOfDamSection(1);

            // The four values after the first argument give the X range and then the Y range of a
            // 400 by 400 square, from 100 to 500 on both axes.
            boreholes = accessor.GetBoreholesWithinXY(1, 100, 500, 100, 500);
            // Like the XY call above, each range query passes the leading 1 and then a smaller
            // bound followed by a larger one: 50 to 100, 90 to 180 and 45 to 60.
            boreholes = accessor.GetBoreholesWithinZ(1, 50, 100);
            boreholes = accessor.GetBoreholesWithinDirection(1, 90, 180);
            boreholes = accessor.GetBoreholesWithinAngle(1, 45, 60);

            // The async version filters with b.Id > 2. The two filters split the ids cleanly: id 2
            // falls only here, and id 3 only there.
            boreholes = accessor.GetBoreholes(b => b.Id <= 2);

            var borehole = accessor.GetBorehole(1);
            // A lookup can take the leading 1 plus a code string. The code "ZK01" matches the Code
            // given to the borehole added below.
            borehole = accessor.GetBorehole(1, "ZK01");
            borehole = accessor.GetBorehole(b => b.Id == 1);
            borehole = accessor.WithProject().WithSections().WithRecords().WithGeophysics().GetBorehole(b => b.Code == "ZK01");

            // 检查钻孔是否存在
            var hasBorehole = accessor.HasBorehole(1);
            hasBorehole = accessor.HasBorehole(1, "ZK01");
            // The same check is passed two codes at once, "ZK01" and "ZK02", after the leading 1.
            hasBorehole = accessor.HasBorehole(1, "ZK01", "ZK02");
            hasBorehole = accessor.HasBorehole(b => b.Id == 2);

            // 增加钻孔
            var addedBorehole = new TorvetoBorehole
            {
                Code = "ZK01",
                Type = BoreholeType.Curtain,
                ProjectId = 1,
                ParentType = BoreholeParentType.Adit,
                ParentId = 1,
                HoleRowIndex = "2",
                HoleOrderIndex = "5",
                HoleIndex = "3",
                Depth = 76.5,
                X = 10086,
                Y = 10000,
                Z = 110,
                Direction = 127.5,
                Angle = 36.1,
                RockLength = 37.6,
                CementThickness = 1.8,
                LayoutType = BoreholeLayoutType.Covered,
                StartDiameter = 130,
                EndDiameter = 76,
                Offset = 0,
                Stake = 110.7,
                GroutingMethod = GroutingMethod.AscendingStage,
                CementType = CementType.Sulfate,
                StartWaterCementRatio = "5",
                EndFlow = 22.1,
                Duration = new TimeSpan(1, 23, 54),
                GroutingDuration = new TimeSpan(0, 56, 33),
                UpliftStandardValue = 16,
                UpliftBoreholeId = 3,
            };
            // Duration is 1 h 23 min 54 s, which is 5034 s. GroutingDuration is 0 h 56 min 33 s,
            // which is 3393 s, so 1641 s shorter. StartWaterCementRatio is given as a string here.
            int boreholeId = accessor.AddBorehole(addedBorehole);
            // Both list entries are the same reference as addedBorehole, which was already passed
            // to AddBorehole. A change made through one entry is seen through the other.
            var addedBoreholeList = new System.Collections.Generic.List<TorvetoBorehole>
             {
                 addedBorehole,
                 addedBorehole
             };
            var boreholeIdList = accessor.AddBoreholeList(addedBoreholeList);

            // 修改钻孔
            accessor.UpdateBorehole(1, addedBorehole);

            // 删除钻孔
            accessor.RemoveBorehole(1);
        }

        /// <summary>
        /// Awaits the async form of each borehole call in sequence. It adds no list insert, and it
        /// ends with a cancellable remove.
        /// </summary>
        private async void BoreholeAccessorAsync()
        {
            // 创建一个钻孔访问器
            BoreholeAccessor accessor = new BoreholeAccessor();

            // 使用访问器的方法查询
            var boreholes = await accessor.GetAllBoreholesAsync();
            // This is the async counterpart of the four-part With... chain used in the synchronous
            // method.
            boreholes = await accessor.WithProject().WithSections().WithRecords().WithGeophysics().GetAllBoreholesAsync();

            boreholes = await accessor.GetBoreholesOfProjectAsync(1);
            boreholes = await accessor.GetBoreholesOfAditAsync(1);
            boreholes = await accessor.GetBoreholesOfDamSectionAsync(1);

            // The arguments match the synchronous XY query: 100 to 500 on each axis.
            boreholes = await accessor.GetBoreholesWithinXYAsync(1, 100, 500, 100, 500);
            boreholes = await accessor.GetBoreholesWithinZAsync(1, 50, 100);
            boreholes = await accessor.GetBoreholesWithinDirectionAsync(1, 90, 180);
            boreholes = await accessor.GetBoreholesWithinAngleAsync(1, 45, 60);

            // The filter is the complement of the synchronous b.Id <= 2.
            boreholes = await accessor.GetBoreholesAsync(b => b.Id > 2);

            var borehole = await accessor.GetBoreholeAsync(1);
            borehole = await accessor.GetBoreholeAsync(1, "ZK01");
            borehole = await accessor.GetBoreholeAsync(b => b.Id == 1);
            borehole = await accessor.WithProject().WithSections().WithRecords().WithGeophysics().GetBoreholeAsync(b => b.Id == 1);

            // 检查钻孔是否存在
            var hasBorehole = await accessor.HasBoreholeAsync(1);
            hasBorehole = await accessor.HasBoreholeAsync(1, "ZK01");
            // Both code arguments are "ZK01" here, unlike the synchronous version, which passes
            // "ZK01" and "ZK02".
            hasBorehole = await accessor.HasBoreholeAsync(1, "ZK01", "ZK01");
            hasBorehole = await accessor.HasBoreholeAsync(b => b.Id == 1);

            // 增加钻孔
            var addedBorehole = new TorvetoBorehole
            {
                Code = "ZK01",
                Type = BoreholeType.Curtain,
                ProjectId = 1,
                ParentType = BoreholeParentType.Adit,
                ParentId = 1,
                HoleRowIndex = "2",
                HoleOrderIndex = "5",
                HoleIndex = "3",
                Depth = 76.5,
                X = 10086,
                Y = 10000,
                Z = 110,
                Direction = 127.5,
                Angle = 36.1,
                RockLength = 37.6,
                CementThickness = 1.8,
                LayoutType = BoreholeLayoutType.Covered,
                StartDiameter = 130,
                EndDiameter = 76,
                Offset = 0,
                Stake = 110.7,
                GroutingMethod = GroutingMethod.AscendingStage,
                CementType = CementType.Sulfate,
                StartWaterCementRatio = "4",
                EndFlow = 22.1,
                Duration = new TimeSpan(1, 23, 54),
                GroutingDuration = new TimeSpan(0, 56, 33),
                UpliftStandardValue = 16,
                UpliftBoreholeId = 3,
            };
            // The object matches the synchronous one except that StartWaterCementRatio is "4"
            // instead of "5".
            int boreholeId = await accessor.AddBoreholeAsync(addedBorehole);

            // 修改钻孔
            await accessor.UpdateBoreholeAsync(1, addedBorehole);

            // 删除钻孔
            await accessor.RemoveBoreholeAsync(1);

            // 支持撤销异步操作
            var tokenSource = new System.Threading.CancellationTokenSource();
            var token = tokenSource.Token;
            // The token goes along with the remove of id 1, which the plain RemoveBoreholeAsync
            // call just above already targeted.
            await accessor.WithCancellationToken(token).RemoveBoreholeAsync(1);
        }

        /// <summary>
        /// Walks through grouting records: reads, with an optional WithBorehole chain, then
        /// existence checks, adds, an update and a remove. The added record is reused in the list
        /// and the update.
        /// </summary>
        private void GroutingRecordAccessor()
        {
            // 创建一个钻孔灌浆记录访问器
            GroutingRecordAccessor accessor = new GroutingRecordAccessor();

            // 使用访问器的方法查询
            var records = accessor.GetAllRecords();
            records = accessor.WithBorehole().GetAllRecords();

            records = accessor.GetRecordsOfBorehole(1);
            // The two calls differ only in the final bool, with the same leading 1 and the same 15
            // to 30 bounds.
            records = accessor.GetRecordsByDepth(1, 15, 30, true);
            records = accessor.GetRecordsByDepth(1, 15, 30, false);

            var record = accessor.GetRecord(1);
            // The lookup takes the leading 1 and a SectionName. "封孔" is also the SectionName of
            // the record added below.
            record = accessor.GetRecord(1, "封孔");
            record = accessor.GetRecord(r => r.Id == 1);
            record = accessor.WithBorehole().GetRecord(r => r.SectionName == "封孔");

            // 检查钻孔记录是否存在
            var hasRecord = accessor.HasRecord(1);
            // The check takes the same 15 and 30 as the GetRecordsByDepth calls above.
            hasRecord = accessor.HasRecord(1, 15, 30);
            hasRecord = accessor.HasRecord(r => r.Id == 1);

            // 增加钻孔记录
            var addedRecord = new GroutingRecord
            {
                ParentId = 1,
                SectionName = "封孔",
                StartDepth = 2.23,
                EndDepth = 76.58,
                Diameter = 110,
                Lu = 15.6,
                Pressure = 11.2,
                StartInjectionRate = 6.1,
                EndInjectionRate = 5.6,
                StartWaterCementRatio = 5,
                EndWaterCementRatio = 5,
                GroutAmount = 12.3,
                CementAmout = 11.1,
                PipeWeight = 2.3,
                AbandonCementAmount = 16.5,
                UnitInjectionAmout = 3.3,
                StartTime = new DateTime(2019, 04, 01, 12, 19, 07),
                EndTime = new DateTime(2019, 04, 01, 13, 23, 47),
                GroutTimeSpan = new TimeSpan(1, 07, 11),
                Remark = "这是一个假数据",
            };
            // EndTime minus StartTime is 1 h 04 min 40 s, while GroutTimeSpan is set separately to
            // 1 h 07 min 11 s. Nothing in this method links the two values. StartWaterCementRatio
            // is numeric here, unlike the string on the borehole.
            int recordId = accessor.AddRecord(addedRecord);
            // The list holds the same record instance twice.
            var addedRecordList = new System.Collections.Generic.List<GroutingRecord>
            {
                 addedRecord,
                 addedRecord
            };
            var recordIdList = accessor.AddRecordList(addedRecordList);

            // 修改钻孔记录
            accessor.UpdateRecord(1, addedRecord);

            // 删除钻孔记录
            accessor.RemoveRecord(1);
        }

        /// <summary>
        /// Async counterpart of the grouting walkthrough. It adds GetRecordsAsync with a predicate
        /// and a cancellable remove at the end.
        /// </summary>
        private async void GroutingRecordAccessorAsync()
        {
            // 创建一个钻孔灌浆记录访问器
            GroutingRecordAccessor accessor = new GroutingRecordAccessor();

            // 使用访问器的方法查询
            var records = await accessor.GetAllRecordsAsync();
            records = await accessor.WithBorehole().GetAllRecordsAsync();

            records = await accessor.GetRecordsOfBoreholeAsync(1);
            records = await accessor.GetRecordsByDepthAsync(1, 15, 30, true);
            records = await accessor.GetRecordsByDepthAsync(1, 15, 30, false);

            // For ids 1, 2 and 3, the filter keeps 1 and 2.
            records = await accessor.GetRecordsAsync(r => r.Id <= 2);

            var record = await accessor.GetRecordAsync(1);
            record = await accessor.GetRecordAsync(1, "封孔");
            // The predicate looks up id 2 here, while the id overload above uses 1.
            record = await accessor.GetRecordAsync(r => r.Id == 2);

            // 检查钻孔记录是否存在
            var hasRecord = await accessor.HasRecordAsync(1);
            hasRecord = await accessor.HasRecordAsync(1, 15, 30);
            hasRecord = await accessor.HasRecordAsync(r => r.Id == 1);

            // 增加钻孔记录
            var addedRecord = new GroutingRecord
            {
                ParentId = 1,
                SectionName = "封孔",
                StartDepth = 2.23,
                EndDepth = 76.58,
                Diameter = 110,
                Lu = 15.6,
                Pressure = 11.2,
                StartInjectionRate = 6.1,
                EndInjectionRate = 5.6,
                StartWaterCementRatio = 5,
                EndWaterCementRatio = 5,
                GroutAmount = 12.3,
                CementAmout = 11.1,
                PipeWeight = 2.3,
                AbandonCementAmount = 16.5,
                UnitInjectionAmout = 3.3,
                StartTime = new DateTime(2019, 04, 01, 12, 19, 07),
                EndTime = new DateTime(2019, 04, 01, 13, 23, 47),
                GroutTimeSpan = new TimeSpan(1, 07, 11),
                Remark = "这是一个假数据",
            };
            int recordId = await accessor.AddRecordAsync(addedRecord);
            var addedRecordList = new System.Collections.Generic.List<GroutingRecord>
            {
                 addedRecord,
                 addedRecord
            };
            // As in the synchronous method, both list entries refer to the record passed to
            // AddRecordAsync just before.
            var recordIdList = await accessor.AddRecordListAsync(addedRecordList);

            // 修改钻孔记录
            await accessor.UpdateRecordAsync(1, addedRecord);

            // 删除钻孔记录
            await accessor.RemoveRecordAsync(1);

            // 支持撤销异步操作
            var tokenSource = new System.Threading.CancellationTokenSource();
            var token = tokenSource.Token;
            // The source is kept in tokenSource, and Cancel is not called on it in this method.
            await accessor.WithCancellationToken(token).RemoveRecordAsync(1);
        }

        /// <summary>
        /// Walks through geophysical records with the same pattern as the grouting records. The
        /// added record holds only a parent, a test type name, a depth and a value.
        /// </summary>
        private void GeophysicalRecordAccessor()
        {
            // 创建一个钻孔物探记录访问器
            GeophysicalRecordAccessor accessor = new GeophysicalRecordAccessor();

            // 使用访问器的方法查询
            var records = accessor.GetAllRecords();
            records = accessor.WithBorehole().GetAllRecords();

            records = accessor.GetRecordsOfBorehole(1);
            // An overload takes a test type name after the leading 1. "波速" matches the
            // TestTypeName of the record added below.
            records = accessor.GetRecordsOfBorehole(1, "波速");

            var record = accessor.GetRecord(1);
            record = accessor.GetRecord(r => r.Id == 1);
            // WithBorehole is chained before the predicate lookup, the same way it is used with
            // GetAllRecords.
            record = accessor.WithBorehole().GetRecord(r => r.Id == 1);

            // 增加钻孔记录
            var addedRecord = new GeophysicalRecord
            {
                ParentId = 1,
                TestTypeName = "波速",
                Depth = 5.5,
                Value = 132
            };
            int recordId = accessor.AddRecord(addedRecord);
            var addedRecordList = new System.Collections.Generic.List<GeophysicalRecord>
            {
                 addedRecord,
                 addedRecord
            };
            // Both list entries are the same instance that AddRecord received.
            var recordIdList = accessor.AddRecordList(addedRecordList);

            // 修改钻孔记录
            accessor.UpdateRecord(1, addedRecord);

            // 删除钻孔记录
            accessor.RemoveRecord(1);
        }

        /// <summary>
        /// Async counterpart of the geophysical walkthrough. It adds a predicate query and ends
        /// with a cancellable remove.
        /// </summary>
        private async void GeophysicalRecordAccessorAsync()
        {
            // 创建一个钻孔物探记录访问器
            GeophysicalRecordAccessor accessor = new GeophysicalRecordAccessor();

            // 使用访问器的方法查询
            var records = await accessor.GetAllRecordsAsync();
            records = await accessor.WithBorehole().GetAllRecordsAsync();

            records = await accessor.GetRecordsOfBoreholeAsync(1);
            records = await accessor.GetRecordsOfBoreholeAsync(1, "波速");

            // For ids 1, 2 and 3, r.Id > 1 keeps 2 and 3.
            records = await accessor.GetRecordsAsync(r => r.Id > 1);

            var record = await accessor.GetRecordAsync(1);
            record = await accessor.GetRecordAsync(r => r.Id == 1);

            // 增加钻孔记录
            var addedRecord = new GeophysicalRecord
            {
                ParentId = 1,
                TestTypeName = "波速",
                Depth = 5.5,
                Value = 132
            };
            int recordId = await accessor.AddRecordAsync(addedRecord);
            var addedRecordList = new System.Collections.Generic.List<GeophysicalRecord>
            {
                 addedRecord,
                 addedRecord
            };
            var recordIdList = await accessor.AddRecordListAsync(addedRecordList);

            // 修改钻孔记录
            await accessor.UpdateRecordAsync(1, addedRecord);

            // 删除钻孔记录
            await accessor.RemoveRecordAsync(1);

            // 支持撤销异步操作
            var token = new System.Threading.CancellationTokenSource().Token;
            // The CancellationTokenSource is created inline and not stored, so only its token is
            // reachable here.
            await accessor.WithCancellationToken(token).RemoveRecordAsync(1);
        }

        /// <summary>
        /// Queries TorvetoDbContext directly with EF Core instead of going through an accessor.
        /// </summary>
        private void UseDbContext()
        {
            // The using block disposes the context when the block ends. All work with it must
            // finish inside the braces.
            using (var dbContext = new TorvetoDbContext())
            {
                // Include loads the three navigation collections with each project. Where keeps Id
                // 1 and 2 and drops 3. ToList runs the query while the context is still open.
                var result = dbContext.Projects
                    .Include(p => p.Adits)
                    .Include(p => p.DamSections)
                    .Include(p => p.Boreholes)
                    .Where(p => p.Id <= 2)
                    .ToList();

                // 更多的使用方法可参考 EF Core 的文档
            }
        }
    }
}
