#nullable enable

using Xamarin.Forms;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.PageModels.Base;
using MvvmHelpers;
using System.Collections.Concurrent;
using RoleService.Contracts;
using DalleVik.Portable.PageModels.Maintenance;
using Splat;

namespace DalleVik.Portable.Pages
{
}
