using System.Collections.Generic;
using DalleVik.Portable.Models;
using Xunit;

namespace DalleVik.Tests.Portable.Models;

public class EquipmentNameTests
{
    // The garage shows a vehicle's year, make and model; showing it leaves the stored model name as it is.
    [Fact]
    public void ShowingTheCombinedNameKeepsAModelNameWithACommaUnchanged()
    {
        var equipment = new Equipment { Make = "Brand", Properties = new Dictionary<string, object> { ["modelYear"] = 2020, ["model"] = "Trail 570, EPS" } };
        equipment.IsChanged = false;

        Assert.Equal("2020 Brand Trail 570", equipment.YearMakeModelCombined);
        Assert.Equal(("Trail 570, EPS", false), (equipment.Model, equipment.IsChanged));
    }
}
