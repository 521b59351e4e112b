/*
 * Declares asynchronous access to device images: fetching or counting those within a date range,
 * letting the user pick one, or capturing a new one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services.Camera
{
	public interface ICameraRollService
	{
		Task<List<ImageModel>> GetImagesAsync(DateTime from, DateTime to);
		Task<int> GetImageCountAsync(DateTime from, DateTime to);
		Task<ImageModel> SelectImageAsync();
		Task<ImageModel> TakeImageAsync();
	}
}
