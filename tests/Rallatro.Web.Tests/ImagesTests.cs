/*
 * Checks the image URL for each incident importance: None gives an empty string, Error its own
 * file, and an undefined value throws Exception.
 */
using System;
using Rallatro.Diag;
using Xunit;

namespace Rallatro.Web.Tests
{
	public class ImagesTests
	{
		[Fact]
		public void IncidentImportanceImage_NoneHasNoImage_OthersHaveTheirOwn()
		{
			Assert.Equal("", Images.GetImageUrlForIncidentImportance(IncidentImportance.None));
			Assert.Equal("/Images/importance_error.png", Images.GetImageUrlForIncidentImportance(IncidentImportance.Error));
			Assert.Throws<Exception>(() => Images.GetImageUrlForIncidentImportance((IncidentImportance)99));
		}
	}
}
