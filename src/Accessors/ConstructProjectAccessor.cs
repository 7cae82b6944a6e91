using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdaVel.TeltaTor.Accessors
{
	/// <summary>
	/// 施工单元工程访问器
	/// </summary>
	public class ConstructProjectAccessor : Accessor<ConstructProjectAccessor, ConstructProject>
	{
		public override ConstructProjectAccessor WithCancellationToken(System.Threading.CancellationToken token)
		{
			this.AsyncToken = token;
			return this;
		}

		/// <summary>
		/// 获取单个完工Project的所有施工单位工程及其分部与单元
		/// </summary>
		/// <param name="projectId"></param>
		/// <returns></returns>
		public List<ConstructProject> GetProjects(int projectId)
		{
			using(var context = GetContext())
			{
				// AsNoTracking is used because the context is disposed on return; callers get
				// detached graphs three levels deep.
				return context.ConstructProjects
					.Where(p => p.ProjectId == projectId)
					.Include(p => p.ConstructComponents)
					.ThenInclude(c => c.ConstructDivisions)
					.ThenInclude(d => d.ConstructUnits)
					.AsNoTracking().ToList();
			}
		}

		/// <summary>
		/// 添加施工单位工程
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		public int AddConstructProject(ConstructProject project)
		{
			if (project == null)
			{
				// 重置查询
				ResetQueryParams();
				// Query parameters are reset before throwing so a failed call leaves the accessor
				// reusable.
				throw new ArgumentNullException(nameof(project), "输入的待添加施工单位工程对象为空");
			}
			using (var context = GetContext())
			{
				// Add tracks the whole reachable graph, so nested components, divisions and units
				// are inserted in the same SaveChanges call.
				context.Add(project);
				context.SaveChanges();
			}
			// 重置查询
			ResetQueryParams();
			// 返回Id
			return project.Id;
		}

		/// <summary>
		/// 添加施工单位工程
		/// </summary>
		/// <param name="projects"></param>
		/// <returns></returns>
		public List<int> AddConstructProjects(IEnumerable<ConstructProject> projects)
		{
			if (projects == null)
			{
				// 重置查询
				ResetQueryParams();
				throw new ArgumentNullException(nameof(projects), "输入的待添加施工单位工程列表为空");
			}
			projects = projects.ToList();
			IEnumerable<int> ids;
			using (var context = GetContext())
			{
				context.AddRange(projects);
				context.SaveChanges();
			}
			// The projects list is read again here, after SaveChanges, from the instances that were
			// added, so a sequence that builds new objects gives the saved ids too.
			ids = (from project in projects select project.Id);
			// 重置查询
			ResetQueryParams();
			// 返回Id
			return ids.ToList();
		}

	}

}
