/*
 * Imports parsed project data into the database inside one transaction. Missing rows are inserted,
 * and existing rows are left alone, updated or replaced, depending on the kind. Save runs the
 * steps in a fixed order: adits and dam sections first, then rows that find those parents by name,
 * then boreholes, then records that find their borehole by code, and finally construction projects
 * and unit–borehole links. Each step uses the one shared context and calls SaveChanges per item or
 * per group, so generated ids are visible to later lookups in the same transaction. Any exception
 * rolls everything back and makes Save return false.
 */
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxdaVel.TeltaTor.Utils
{
    public class UnionDataImporter
    {
        /// <summary>
        /// Scopes the name and code lookups below, so only rows of this project match.
        /// SaveConstructProjects is the exception: it compares against each incoming project's own
        /// ProjectId.
        /// </summary>
        public int ProjectId { get; set; }
        public IEnumerable<Adit> Adits { get; set; }
        public IEnumerable<DamSection> DamSections { get; set; }

        /// <summary>
        /// Keyed by adit name. A null list is skipped; a non-null list replaces all control points
        /// of that adit.
        /// </summary>
        public Dictionary<string, List<AditControlPoint>> AditControlPointDict { get; set; }
        /// <summary>
        /// Keyed by the parent's name, which is looked up as an adit or a dam section name
        /// depending on the ParentType of the list's first borehole.
        /// </summary>
        public Dictionary<string, List<TorvetoBorehole>> BoreholeDict { get; set; }
        /// <summary>
        /// This and the three record dictionaries below are keyed by borehole code within
        /// ProjectId.
        /// </summary>
        public Dictionary<string, List<DesignTorvetoSection>> DesignSectionDict { get; set; }
        public Dictionary<string, List<GroutingRecord>> GroutingRecordDict { get; set; }
        public Dictionary<string, List<GeophysicalRecord>> GeophysicalRecordDict { get; set; }
        public Dictionary<string, List<InclinationRecord>> InclinationRecordDict { get; set; }

        public IEnumerable<ConstructProject> ConstructProjects { get; set; }
        /// <summary>
        /// Each tuple holds contract code, component name, division name, unit name and borehole
        /// code, in that order.
        /// </summary>
        public IEnumerable<Tuple<string, string, string, string, string>> ConstructBoreholes { get; set; }

        /// <summary>
        /// Returns true only when every step finished and the commit went through. A null
        /// collection or dictionary throws inside the try, so, like a database error, it is printed
        /// to the console and rolls back every row written so far.
        /// </summary>
        public bool Save()
        {
            using (TorvetoDbContext context = new TorvetoDbContext())
            {
                using (IDbContextTransaction transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        // Parents must be saved before the dependent steps, because those steps
                        // find their parent by name or code and need its generated id.
                        SaveAdits(context);
                        SaveDamSections(context);
                        SaveAditControlPoints(context);
                        SaveBoreholes(context);
                        SaveDesignSections(context);
                        SaveGroutingRecords(context);
                        SaveGeophysicalRecords(context);
                        SaveInclinationRecords(context);

                        // Runs last so that the links can find both the units saved here and the
                        // boreholes saved above.
                        SaveConstructProjects(context);
                        SaveConstructBoreholes(context);

                        transaction.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts only adits whose name is not yet used in ProjectId; an adit that already exists
        /// is neither updated nor replaced.
        /// </summary>
        private void SaveAdits(TorvetoDbContext context)
        {
            foreach (Adit adit in this.Adits)
            {
                // Untracked, because the row is only tested for existence and never modified.
                Adit existedRecord = context.Adits.AsNoTracking().FirstOrDefault(a => a.ProjectId == ProjectId && a.Name == adit.Name);
                if (existedRecord != null)
                {
                    continue;
                }
                else
                {
                    adit.ClearRelatedProperties();
                    context.Add(adit);
                    // Saving each adit at once gives it its id, which the later steps read back by
                    // name.
                    context.SaveChanges();
                }
            }
        }

        private void SaveAditControlPoints(TorvetoDbContext context)
        {
            foreach (var pair in this.AditControlPointDict.Where(p => p.Value != null))
            {
                // An adit name not found in ProjectId drops that adit's points silently.
                Adit adit = context.Adits.AsNoTracking().FirstOrDefault(a => a.ProjectId == ProjectId && a.Name == pair.Key);
                if (adit == null)
                {
                    continue;
                }

                IQueryable<AditControlPoint> existedRecords = context.AditControlPoints.Where(p => p.AditId == adit.Id);
                if (existedRecords != null)
                {
                    // The removal and the insertion are flushed by the same SaveChanges, so the
                    // points are replaced as a set. For example, an adit with three stored points
                    // and two incoming ones ends with the two.
                    context.AditControlPoints.RemoveRange(existedRecords);
                }

                // Points take the stored adit's id, since the incoming objects only know the adit
                // by its dictionary key.
                pair.Value.ForEach(p => p.AditId = adit.Id);
                context.AditControlPoints.AddRange(pair.Value);
                context.SaveChanges();
            }
        }

        private void SaveDamSections(TorvetoDbContext context)
        {
            foreach (DamSection dam in this.DamSections)
            {
                DamSection existedRecord = context.DamSections.AsNoTracking().FirstOrDefault(d => d.ProjectId == ProjectId && d.Name == dam.Name);
                if (existedRecord != null)
                {
                    continue;
                }
                else
                {
                    dam.ClearRelatedProperties();
                    context.Add(dam);
                    context.SaveChanges();
                }
            }
        }

        private void SaveBoreholes(TorvetoDbContext context)
        {
            foreach (var pair in this.BoreholeDict)
            {
                int parentId = -1;
                // The parent type is read from the first borehole only. An empty list gives null,
                // so parentId stays -1 and the entry is skipped; the same happens when the parent
                // name is not found.
                if (pair.Value.FirstOrDefault()?.ParentType == BoreholeParentType.Adit)
                {
                    Adit parent = context.Adits.AsNoTracking().FirstOrDefault(a => a.ProjectId == ProjectId && a.Name == pair.Key);
                    if (parent != null)
                    {
                        parentId = parent.Id;
                    }
                }
                else if (pair.Value.FirstOrDefault()?.ParentType == BoreholeParentType.DamSection)
                {
                    DamSection parent = context.DamSections.AsNoTracking().FirstOrDefault(d => d.ProjectId == ProjectId && d.Name == pair.Key);
                    if (parent != null)
                    {
                        parentId = parent.Id;
                    }
                }

                if (parentId < 0)
                {
                    continue;
                }

                foreach (TorvetoBorehole borehole in pair.Value)
                {
                    // Tracked query, so the changes made on existedBorehole are detected and
                    // written by the SaveChanges below.
                    TorvetoBorehole existedBorehole = context.TorvetoBoreholes.FirstOrDefault(b => b.ProjectId == ProjectId && b.Code == borehole.Code);
                    if (existedBorehole == null)
                    {
                        // New boreholes get the resolved parent's id; for example, key "A1" naming
                        // an adit with id 7 gives each new borehole in the list ParentId 7.
                        borehole.ParentId = parentId;
                        context.Add(borehole);
                        context.SaveChanges();
                    }
                    else
                    {
                        existedBorehole.UpdatePropertiesFrom(borehole, "ParentId");
                        context.SaveChanges();
                    }
                }
            }
        }

        private void SaveDesignSections(TorvetoDbContext context)
        {
            foreach (var pair in this.DesignSectionDict)
            {
                // Untracked, because only the borehole's id is needed.
                TorvetoBorehole borehole = context.TorvetoBoreholes.AsNoTracking().FirstOrDefault(b => b.ProjectId == ProjectId && b.Code == pair.Key);
                if (borehole == null)
                {
                    continue;
                }

                // Count() runs the query, so the sections are removed only when the borehole
                // already has some. The new list then replaces them wholesale.
                IEnumerable<DesignTorvetoSection> existedSections = context.DeisngTorvetoSections.Where(s => s.ParentId == borehole.Id).AsEnumerable();
                if (existedSections != null && existedSections.Count() > 0)
                {
                    context.DeisngTorvetoSections.RemoveRange(existedSections);
                }

                // A null list throws here, which aborts and rolls back the whole import.
                pair.Value.ForEach(s => s.ParentId = borehole.Id);
                context.AddRange(pair.Value);
                context.SaveChanges();
            }
        }

        private void SaveGroutingRecords(TorvetoDbContext context)
        {
            foreach (var pair in this.GroutingRecordDict)
            {
                TorvetoBorehole borehole = context.TorvetoBoreholes.AsNoTracking().FirstOrDefault(b => b.ProjectId == ProjectId && b.Code == pair.Key);
                if (borehole == null)
                {
                    continue;
                }

                foreach (GroutingRecord record in pair.Value)
                {
                    // A grouting record is identified by its borehole plus SectionName; a match is
                    // updated in place, otherwise the record is inserted.
                    GroutingRecord existedRecord = context.GroutingRecords.FirstOrDefault(r => r.ParentId == borehole.Id && r.SectionName == record.SectionName);
                    if (existedRecord == null)
                    {
                        record.ParentId = borehole.Id;
                        context.Add(record);
                        context.SaveChanges();
                    }
                    else
                    {
                        existedRecord.UpdatePropertiesFrom(record, "ParentId", "Borehole");
                        context.SaveChanges();
                    }
                }
            }
        }

        private void SaveGeophysicalRecords(TorvetoDbContext context)
        {
            foreach (var pair in this.GeophysicalRecordDict)
            {
                TorvetoBorehole borehole = context.TorvetoBoreholes.AsNoTracking().FirstOrDefault(b => b.ProjectId == ProjectId && b.Code == pair.Key);
                if (borehole == null)
                {
                    continue;
                }

                foreach (GeophysicalRecord geophysic in pair.Value)
                {
                    // A geophysical record is identified by its borehole plus an exact Depth
                    // match.
                    GeophysicalRecord existedRecord = context.GeophysicalRecords.FirstOrDefault(r => r.ParentId == borehole.Id && r.Depth ==  geophysic.Depth);
                    if (existedRecord == null)
                    {
                        geophysic.ParentId = borehole.Id;
                        context.Add(geophysic);
                        context.SaveChanges();
                    }
                    else
                    {
                        existedRecord.UpdatePropertiesFrom(geophysic, "ParentId", "Borehole");
                        context.SaveChanges();
                    }
                }
            }
        }

        private void SaveInclinationRecords(TorvetoDbContext context)
        {
            foreach (var pair in this.InclinationRecordDict)
            {
                TorvetoBorehole borehole = context.TorvetoBoreholes.AsNoTracking().FirstOrDefault(b => b.ProjectId == ProjectId && b.Code == pair.Key);
                if (borehole == null)
                {
                    continue;
                }

                foreach (InclinationRecord record in pair.Value)
                {
                    // The lookup keys on the borehole alone. If a row already exists, each
                    // incoming record is copied onto that same row in turn. If none exists, the
                    // first record is inserted and the later ones are then copied onto it, so the
                    // row ends with the last record's values.
                    InclinationRecord existedRecord = context.InclinationRecords.FirstOrDefault(i => i.ParentId == borehole.Id);
                    if (existedRecord == null)
                    {
                        record.ParentId = borehole.Id;
                        context.Add(record);
                        context.SaveChanges();
                    }
                    else
                    {
                        existedRecord.UpdatePropertiesFrom(record, "ParentId", "Borehole");
                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Walks the project, component, division and unit levels, each matched by name (units by
        /// Code) under its resolved parent. Only levels that already exist are descended into.
        /// </summary>
        private void SaveConstructProjects(TorvetoDbContext context)
        {
            foreach (ConstructProject project in this.ConstructProjects)
            {
                var existedProject = context.ConstructProjects.AsNoTracking().FirstOrDefault(p => p.ProjectId == project.ProjectId && p.Name == project.Name);
                if (existedProject == null)
                {
                    // Add tracks the new project together with the entities reachable from it, so
                    // its whole subtree is inserted here and the continue skips descending into
                    // it.
                    context.Add(project);
                    context.SaveChanges();

                    continue;
                }

                // The stored id is used because the incoming object's own id is not what the
                // database assigned.
                int projectId = existedProject.Id;
                foreach (ConstructComponent component in project.ConstructComponents)
                {
                    var existedComponent = context.ConstructComponents.AsNoTracking().FirstOrDefault(c => c.ConstructProjectId == projectId && c.Name == component.Name);
                    if (existedComponent == null)
                    {
                        component.ConstructProjectId = projectId;
                        // As with the project, the new component is inserted along with its
                        // divisions and units.
                        context.Add(component);
                        context.SaveChanges();

                        continue;
                    }

                    int componentId = existedComponent.Id;
                    foreach (ConstructDivision division in component.ConstructDivisions)
                    {
                        var existedDivision = context.ConstructDivisions.AsNoTracking().FirstOrDefault(d => d.ConstructComponentId == componentId && d.Name == division.Name);
                        if (existedDivision == null)
                        {
                            division.ConstructComponentId = componentId;
                            context.Add(division);
                            context.SaveChanges();

                            continue;
                        }

                        int divisionId = existedDivision.Id;
                        foreach (ConstructUnit unit in division.ConstructUnits)
                        {
                            // Tracked, unlike the levels above, because an existing unit is
                            // updated rather than skipped.
                            var existedUnit = context.ConstructUnits.FirstOrDefault(u => u.ConstructDivisionId == divisionId && u.Code == unit.Code);
                            if (existedUnit == null)
                            {
                                unit.ConstructDivisionId = divisionId;
                                context.Add(unit);
                                context.SaveChanges();

                                continue;
                            }

                            // Existing units are the only level whose values are refreshed from
                            // the import.
                            existedUnit.UpdatePropertiesFrom(unit, "ConstructDivisionId", "ConstructDivision");
                            context.SaveChanges();
                        }
                    }
                }
            }
        }

        private void SaveConstructBoreholes(TorvetoDbContext context)
        {
            // Units (with their full parent chain) and boreholes are loaded once into memory.
            // Because the earlier steps already called SaveChanges in this transaction, rows they
            // inserted are included.
            var units = context.ConstructUnits.AsNoTracking().Include(u => u.ConstructDivision).ThenInclude(d => d.ConstructComponent).ThenInclude(c => c.ConstructProject).ToList();
            var boreholes = context.TorvetoBoreholes.AsNoTracking().ToList();

            foreach (var relationship in ConstructBoreholes)
            {
                string contractCode = relationship.Item1;
                string componentName = relationship.Item2;
                string divisionName = relationship.Item3;
                string unitName = relationship.Item4;
                string boreholeCode = relationship.Item5;

                // The unit must match by name at every level of its chain and belong to ProjectId.
                // For example, ("C-01", "Dam", "Left", "U3", "B12") links unit U3 under division
                // Left, component Dam and contract C-01 to borehole B12.
                ConstructUnit unit = units.FirstOrDefault(u => u.Name == unitName && u.ConstructDivision.Name == divisionName
                                                            && u.ConstructDivision.ConstructComponent.Name == componentName
                                                            && u.ConstructDivision.ConstructComponent.ConstructProject.ContractCode == contractCode
                                                            && u.ConstructDivision.ConstructComponent.ConstructProject.ProjectId == ProjectId);
                TorvetoBorehole bh = boreholes.FirstOrDefault(b => b.ProjectId == ProjectId && b.Code == boreholeCode);

                // A tuple whose unit or borehole cannot be resolved is skipped without error.
                if (unit == null || bh == null)
                {
                    continue;
                }

                // An existing unit–borehole pair is never inserted twice; duplicate tuples in the
                // input are skipped the same way.
                var existedRelationship = context.ConstructBoreholes.FirstOrDefault(b => b.UnitId == unit.Id && b.BoreholeId == bh.Id);
                if (existedRelationship != null)
                {
                    continue;
                }

                var cb = new ConstructBorehole()
                {
                    BoreholeId = bh.Id,
                    UnitId = unit.Id
                };
                context.Add(cb);
                context.SaveChanges();
            }
        }
    }
}
