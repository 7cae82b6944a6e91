using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdaVel.TeltaTor.Accessors
{
	/// <summary>
	/// 施工单元钻孔关系访问器
	/// </summary>
	public class ConstructBoreholeAccessor : Accessor<ConstructBoreholeAccessor, ConstructBorehole>
	{
		public override ConstructBoreholeAccessor WithCancellationToken(System.Threading.CancellationToken token)
		{
			this.AsyncToken = token;
			return this;
		}

		/// <summary>
		/// 获取施工单元对应的所有钻孔信息
		/// </summary>
		/// <param name="unitId"></param>
		/// <returns></returns>
		public List<ConstructBorehole> GetBoreholesOfUnit(int unitId)
		{
			using (var context = GetContext())
			{
				// Results are detached because the context is disposed on return.
				return context.ConstructBoreholes
					.Where(b => b.UnitId == unitId).AsNoTracking().ToList();
			}
		}

		/// <summary>
		/// 添加多条施工单元钻孔关系数据
		/// </summary>
		/// <param name="boreholes"></param>
		/// <returns></returns>
		public List<int> AddConstructBoreholes(IEnumerable<ConstructBorehole> boreholes)
		{
			if (boreholes == null)
			{
				// 重置查询
				ResetQueryParams();
				throw new ArgumentNullException(nameof(boreholes), "输入的待添加施工单元与钻孔关系列表为空");
			}
			boreholes = boreholes.ToList();
			IEnumerable<int> ids;
			using (var context = GetContext())
			{
				// An empty sequence adds nothing and yields an empty id list.
				context.AddRange(boreholes);
				context.SaveChanges();
			}
			// The boreholes list is read a second time after SaveChanges, from the same instances.
			ids = (from borehole in boreholes select borehole.Id);
			// 重置查询
			ResetQueryParams();
			// 返回Id
			return ids.ToList();
		}
	}

}
