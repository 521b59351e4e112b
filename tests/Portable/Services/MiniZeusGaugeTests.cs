/*
 * Checks MiniZeusService.CheckPasscode against a fake passcode characteristic built with
 * DispatchProxy. The test reaches the service's non-public characteristic list by reflection and
 * adds the fake. It then tries a wrong passcode and the right one, and the fake changes what Read
 * returns only after the matching bytes are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.BluetoothLEMiniZeus;
using Plugin.BluetoothLE;
using Xunit;

namespace DalleVik.Tests.Portable.Services
{
    public class MiniZeusGaugeTests
    {
        /// <summary>The gauge's passcode characteristic: it reads 0,0,0,0 while locked; the right passcode written unlocks it, and it then reads the passcode back.</summary>
        public class PasscodeCharacteristic : DispatchProxy
        {
            public byte[] Passcode;
            byte[] reads = { 0, 0, 0, 0 };

            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case "get_Uuid": return new Guid(CharacteristicInfo.UUIDPasscode);
                    case "Write":
                        // A wrong write leaves reads at zeros; a matching write swaps in the
                        // passcode bytes for every later read.
                        if (((byte[])args[0]).SequenceEqual(Passcode)) reads = Passcode;
                        // Write and Read answer with a single-value observable, the shape the
                        // interface returns.
                        return Observable.Return(new CharacteristicGattResult((IGattCharacteristic)(object)this, (byte[])args[0]));
                    case "Read": return Observable.Return(new CharacteristicGattResult((IGattCharacteristic)(object)this, reads));
                    // Any other member gets a default value or null, so the service can touch it
                    // without the fake throwing.
                    default: return method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
                }
            }
        }

        [Fact]
        public async Task A_locked_gauge_refuses_a_wrong_passcode_and_takes_the_right_one()
        {
            // DispatchProxy.Create yields an IGattCharacteristic whose every call goes to Invoke
            // above.
            var gauge = DispatchProxy.Create<IGattCharacteristic, PasscodeCharacteristic>();
            ((PasscodeCharacteristic)(object)gauge).Passcode = Encoding.UTF8.GetBytes("4321");
            var service = new MiniZeusService(null);
            // ServiceCharacteristics is non-public, so reflection is the way in; the fake must be
            // in the list before CheckPasscode runs.
            var characteristics = (List<CharacteristicInfo>)typeof(BluetoothHelper).GetProperty("ServiceCharacteristics", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service.BleHelper);
            characteristics.Add(new CharacteristicInfo(gauge));

            Assert.False((await service.CheckPasscode("1234")).IsCorrectPasscode);
            Assert.True((await service.CheckPasscode("4321")).IsCorrectPasscode);
        }
    }
}
