/*
 * Converts core domain objects, whose types are written with full namespace qualification, into
 * the unqualified API-side types by building a new API object and copying fields across. Every
 * method is static and shares no state, so calls can be made in any order. Each method rejects a
 * null argument with ArgumentNullException. Collection methods pass each element to the matching
 * single-item method, and the record converters pick the API subtype from the record's runtime
 * type. Node conversion runs a chain: ConvertToApiNode calls ConvertToApiRoom, which calls
 * ConvertToApiMeasurePoint, which in turn calls ConvertToApiDevice and ConvertToApiNodeEquipment.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rallatro.Core;
using Rallatro.Data;
using Rallatro.Communal;
using Rallatro.TransitionModel;

namespace Rallatro.Web.Api
{
    /// <summary>
    /// Класс, отвечающий за конвертирование объектов ядра в объекты интерфейса общего доступа
    /// </summary>
    class ObjectConverter
    {
        // MeasurePointConsumptionRecord

        /// <summary>
        /// Конвертировать коллекцию объектов потребления (MeasurePointConsumptionRecordCollection) 
        /// в массив объектов потребления интерфейса (MeasurePointConsumptionRecord[]) 
        /// </summary>
        public static MeasurePointConsumptionRecord[] ConvertToApiConsumptionRecordArray(MeasurePointConsumptionRecordCollection consumption)
        {
            // A null collection is rejected, but an empty one gives an empty array, not null.
            if (consumption == null) throw new ArgumentNullException("consumption");

            // The collection's size is never read, so results go into a growing list that is
            // copied to an array at the end.
            List<MeasurePointConsumptionRecord> recordList = new List<MeasurePointConsumptionRecord>();

            // Each element goes through ConvertToApiConsumptionRecord in enumeration order. For
            // example, gas, gas, electric gives a three-element array of GasConsumptionRecord,
            // GasConsumptionRecord, ElectricConsumptionRecord. A null element throws inside that
            // call and aborts the whole conversion.
            foreach (Rallatro.Data.MeasurePointConsumptionRecord dataRecord in consumption)
                recordList.Add(ConvertToApiConsumptionRecord(dataRecord));

            return recordList.ToArray();
        }

        /// <summary>
        /// Конвертировать объект потребления ядра 
        /// MeasurePointConsumptionRecord (MeasurePointConsumptionRecordElectricity, MeasurePointConsumptionRecordGas, MeasurePointConsumptionRecordWater)
        /// в объект потребления интерфейса MeasurePointConsumptionRecord (ElectricConsumptionRecord, GasConsumptionRecord, WaterConsumptionRecord)
        /// </summary>
        public static MeasurePointConsumptionRecord ConvertToApiConsumptionRecord(Rallatro.Data.MeasurePointConsumptionRecord dataRecord)
        {
            // Null is rejected here too, so a null element inside a collection also fails.
            if (dataRecord == null) throw new ArgumentNullException("dataRecord");

            // The subtype is chosen by runtime type tests in a fixed order: electricity, then gas.
            // Any other record falls through to the water branch.
            if (dataRecord is Rallatro.Data.MeasurePointConsumptionRecordElectricity)
            {
                Rallatro.Data.MeasurePointConsumptionRecordElectricity elec = (Rallatro.Data.MeasurePointConsumptionRecordElectricity)dataRecord;
                // Besides ResourceKind and DateTime, sixteen values are copied one to one with no
                // unit or sign conversion: the Ap, An, Rp and Rn quartet for each index from 1
                // through 4.
                return new ElectricConsumptionRecord()
                {
                    ResourceKind = elec.ResourceKind,
                    DateTime = elec.DateTime,
                    Ap1 = elec.Ap1,
                    An1 = elec.An1,
                    Rp1 = elec.Rp1,
                    Rn1 = elec.Rn1,
                    Ap2 = elec.Ap2,
                    An2 = elec.An2,
                    Rp2 = elec.Rp2,
                    Rn2 = elec.Rn2,
                    Ap3 = elec.Ap3,
                    An3 = elec.An3,
                    Rp3 = elec.Rp3,
                    Rn3 = elec.Rn3,
                    Ap4 = elec.Ap4,
                    An4 = elec.An4,
                    Rp4 = elec.Rp4,
                    Rn4 = elec.Rn4
                };
            }
            else if (dataRecord is Rallatro.Data.MeasurePointConsumptionRecordGas)
            {
                Rallatro.Data.MeasurePointConsumptionRecordGas gas = (Rallatro.Data.MeasurePointConsumptionRecordGas)dataRecord;
                // Gas consumption carries WorkTime, V_std, T, P and V. The totals converter below
                // copies only WorkTime, V_std and V.
                return new GasConsumptionRecord()
                {
                    ResourceKind = gas.ResourceKind,
                    DateTime = gas.DateTime,
                    WorkTime = gas.WorkTime,
                    V_std = gas.V_std,
                    T = gas.T,
                    P = gas.P,
                    V = gas.V
                };
            }
            else
            {
                // This branch has no type test. A record that is neither electricity nor gas is
                // cast to the water type, and the explicit cast throws InvalidCastException if it
                // is some other subtype.
                Rallatro.Data.MeasurePointConsumptionRecordWater wat = (Rallatro.Data.MeasurePointConsumptionRecordWater)dataRecord;
                // Water consumption copies in, out and delta values for T, M, Q, P and V, plus the
                // single values T_cw and T_outdoor, alongside WorkTime.
                return new WaterConsumptionRecord()
                {
                    ResourceKind = wat.ResourceKind,
                    DateTime = wat.DateTime,
                    WorkTime = wat.WorkTime,
                    T_in = wat.T_in,
                    T_out = wat.T_out,
                    T_delta = wat.T_delta,
                    T_cw = wat.T_cw,
                    T_outdoor = wat.T_outdoor,
                    M_in = wat.M_in,
                    M_out = wat.M_out,
                    M_delta = wat.M_delta,
                    Q_in = wat.Q_in,
                    Q_out = wat.Q_out,
                    Q_delta = wat.Q_delta,
                    P_in = wat.P_in,
                    P_out = wat.P_out,
                    P_delta = wat.P_delta,
                    V_in = wat.V_in,
                    V_out = wat.V_out,
                    V_delta = wat.V_delta
                };
            }
        }

        // MeasurePointTotalsRecord

        /// <summary>
        /// Конвертировать коллекцию объектов итогов ядра (MeasurePointTotalsRecordCollection) 
        /// в массив объектов итогов интерфейса (MeasurePointTotalsRecord[]) 
        /// </summary>
        public static MeasurePointTotalsRecord[] ConvertToApiTotalsRecordArray(MeasurePointTotalsRecordCollection totals)
        {
            // The null rule and the empty-to-empty-array result are the same as for consumption
            // collections.
            if (totals == null) throw new ArgumentNullException("totals");

            List<MeasurePointTotalsRecord> recordList = new List<MeasurePointTotalsRecord>();

            // Elements keep their enumeration order. A null element makes ConvertToApiTotalsRecord
            // throw and stops the conversion.
            foreach (Rallatro.Data.MeasurePointTotalsRecord dataRecord in totals)
                recordList.Add(ConvertToApiTotalsRecord(dataRecord));

            return recordList.ToArray();
        }

        /// <summary>
        /// Конвертировать объект итогов ядра 
        /// MeasurePointTotalsRecord (MeasurePointTotalsRecordElectricity, MeasurePointTotalsRecordGas, MeasurePointTotalsRecordWater)
        /// в объект итогов интерфейса MeasurePointTotalsRecord (ElectricTotalsRecord, GasTotalsRecord, WaterTotalsRecord)
        /// </summary>
        public static MeasurePointTotalsRecord ConvertToApiTotalsRecord(Rallatro.Data.MeasurePointTotalsRecord dataRecord)
        {
            if (dataRecord == null) throw new ArgumentNullException("dataRecord");

            // Dispatch uses the same order as the consumption converter: electricity first, then
            // gas, with everything else treated as water.
            if (dataRecord is Rallatro.Data.MeasurePointTotalsRecordElectricity)
            {
                Rallatro.Data.MeasurePointTotalsRecordElectricity elec = (Rallatro.Data.MeasurePointTotalsRecordElectricity)dataRecord;
                // Electric totals copy the same sixteen indexed values as electric consumption
                // records.
                return new ElectricTotalsRecord()
                {
                    ResourceKind = elec.ResourceKind,
                    DateTime = elec.DateTime,
                    Ap1 = elec.Ap1,
                    An1 = elec.An1,
                    Rp1 = elec.Rp1,
                    Rn1 = elec.Rn1,
                    Ap2 = elec.Ap2,
                    An2 = elec.An2,
                    Rp2 = elec.Rp2,
                    Rn2 = elec.Rn2,
                    Ap3 = elec.Ap3,
                    An3 = elec.An3,
                    Rp3 = elec.Rp3,
                    Rn3 = elec.Rn3,
                    Ap4 = elec.Ap4,
                    An4 = elec.An4,
                    Rp4 = elec.Rp4,
                    Rn4 = elec.Rn4
                };
            }
            else if (dataRecord is Rallatro.Data.MeasurePointTotalsRecordGas)
            {
                Rallatro.Data.MeasurePointTotalsRecordGas gas = (Rallatro.Data.MeasurePointTotalsRecordGas)dataRecord;
                // Totals for gas hold fewer fields than consumption: T and P are not transferred.
                return new GasTotalsRecord()
                {
                    ResourceKind = gas.ResourceKind,
                    DateTime = gas.DateTime,
                    WorkTime = gas.WorkTime,
                    V_std = gas.V_std,
                    V = gas.V
                };
            }
            else
            {
                // As in the consumption converter, a non-water subtype reaching this cast raises
                // InvalidCastException.
                Rallatro.Data.MeasurePointTotalsRecordWater wat = (Rallatro.Data.MeasurePointTotalsRecordWater)dataRecord;
                // Water totals copy a subset of the consumption fields. There are no temperatures
                // or pressures, and of the deltas only Q_delta is kept, not M_delta or V_delta.
                return new WaterTotalsRecord()
                {
                    ResourceKind = wat.ResourceKind,
                    DateTime = wat.DateTime,
                    WorkTime = wat.WorkTime,
                    M_in = wat.M_in,
                    M_out = wat.M_out,
                    Q_in = wat.Q_in,
                    Q_out = wat.Q_out,
                    Q_delta = wat.Q_delta,
                    V_in = wat.V_in,
                    V_out = wat.V_out
                };
            }
        }

        // MeasurePoint

        /// <summary>
        /// Конвертировать объект ТТ ядра (MeasurePoint) 
        /// в объект интерфейса представления ТТ (MeasurePoint)
        /// </summary>
        /// <param name="measurePoint">Объект ТТ ядра MeasurePoint</param>
        public static MeasurePoint ConvertToApiMeasurePoint(Rallatro.Core.MeasurePoint measurePoint)
        {
            // The measure point itself must be non-null, but its Device and Counter may be null.
            if (measurePoint == null) throw new ArgumentNullException("measurePoint");

            MeasurePoint apiItem = new MeasurePoint();
            // Scalar and descriptive fields are assigned directly, the same way for every measure
            // point.
            apiItem.Id = measurePoint.Id;
            apiItem.Title = measurePoint.Title;
            apiItem.FullTitle = measurePoint.FullTitle;
            apiItem.Address = measurePoint.Address;
            apiItem.SystemType = measurePoint.SystemType;
            apiItem.Type = measurePoint.Type;
            apiItem.Number = measurePoint.Number;
            apiItem.Comment = measurePoint.Comment;
            apiItem.State = measurePoint.State;
            apiItem.IsDoublePipeHotWaterSystem = measurePoint.IsDoublePipeHotWaterSystem;
            apiItem.IsTwoChannels = measurePoint.IsTwoChannels;

            // With no device, the API object's Device keeps its default value instead of getting
            // an empty object.
            if (measurePoint.Device != null)
                apiItem.Device = ConvertToApiDevice(measurePoint.Device);

            // Uses the same equipment converter as room counters, so only the serial number and
            // model id and title reach the API.
            if (measurePoint.Counter != null)
                apiItem.Counter = ConvertToApiNodeEquipment(measurePoint.Counter);

            return apiItem;
        }

        /// <summary>
        /// Конвертировать объект ядра устройства сбора данных (Device) 
        /// в объект инетерфейса устройтва сбора даннных (Device)
        /// </summary>
        /// <param name="device">Объект устройтсва сбора данных ядра (Device)</param>
        public static Device ConvertToApiDevice(Rallatro.Core.Device device)
        {
            // A null device is rejected here, though ConvertToApiMeasurePoint checks before
            // calling.
            if (device == null) throw new ArgumentNullException("device");

            Device apiItem = new Device();
            apiItem.SerialNumber = device.SerialNumber;

            // A fresh API DeviceType is built from Model and Title. Because device.DeviceType is
            // read without a check, it must be set, or a NullReferenceException follows.
            DeviceType deviceType = new DeviceType();
            deviceType.Model = device.DeviceType.Model;
            deviceType.Title = device.DeviceType.Title;

            apiItem.DeviceType = deviceType;

            return apiItem;
        }

        /// <summary>
        /// Конвернтировать объект ядра, представляющий собой оборудование узла (NodeEquipment),
        /// которое может быть как основным счётчиком (Counter), так и любым другим техническим средством (InformationCalculator),
        /// в объект представления оборудования узла (NodeEquipment)
        /// </summary>
        /// <param name="nodeEquipment">Объект ядра (NodeEquipment)</param>
        public static NodeEquipment ConvertToApiNodeEquipment(Rallatro.Core.NodeEquipment nodeEquipment)
        {
            // Used both for a measure point's Counter and for each entry of a room's Counters
            // array.
            if (nodeEquipment == null) throw new ArgumentNullException("nodeEquipment");

            NodeEquipment apiItem = new NodeEquipment();
            apiItem.SerialNumber = nodeEquipment.SerialNumber;

            // nodeEquipment.Model is read without a null check, so equipment without a model fails
            // here with NullReferenceException.
            EquipmentModel model = new EquipmentModel();
            model.Id = nodeEquipment.Model.Id;
            model.Title = nodeEquipment.Model.Title;

            apiItem.Model = model;

            return apiItem;
        }


        /// <summary>
        /// Конвертировать объект ядра узла (Node) в объект представления узла (Node)
        /// </summary>
        /// <param name="node">Объект ядра узла (Node)</param>
        public static Node ConvertToApiNode(Rallatro.Core.Node node)
        {
            if (node == null) throw new ArgumentNullException("node");

            Node apiItem = new Node();
            // These fields are copied for every node type. Rooms are filled in only for one type
            // below.
            apiItem.Id = node.Id;
            apiItem.Title = node.Title;
            apiItem.Address = node.Address;
            apiItem.Type = node.Type;
            apiItem.Number = node.Number;
            apiItem.Comment = node.Comment;
            apiItem.ResponsibleName = node.ResponsibleName;
            apiItem.ResponsiblePhone = node.ResponsiblePhone;

            // Only nodes typed MultiApartment get rooms, and they are cast to House. A node with
            // that type that is not a House throws InvalidCastException. All other types leave
            // Rooms at its default.
            if (node.Type == NodeType.MultiApartment)
            {
                House house = (House)node;

                // A null Rooms collection leaves the API Rooms unset, while an empty one gives an
                // empty array.
                if (house.Rooms != null)
                {
                    // Capacity is preset from Count, so the list does not grow while rooms are
                    // added.
                    List<Room> roomList = new List<Room>(house.Rooms.Count);

                    // Each room is converted in full, including its measure points and counters. A
                    // null room throws ArgumentNullException and aborts the node conversion.
                    foreach (Rallatro.Communal.Room room in house.Rooms)
                        roomList.Add(ConvertToApiRoom(room));

                    apiItem.Rooms = roomList.ToArray();
                }
            }

            return apiItem;
        }
        
        /// <summary>
        /// Конвертировать объект ядра помещения (Room) в объект представления помещения (Room)
        /// </summary>
        /// <param name="room">Объект ядра помещения (Room)</param>
        public static Room ConvertToApiRoom(Rallatro.Communal.Room room)
        {
            if (room == null) throw new ArgumentNullException("room");

            Room apiItem = new Room();

            // Room scalar fields are copied directly before the two nested arrays are handled.
            apiItem.Id = room.Id;
            apiItem.Title = room.Title;
            apiItem.PersonalAccountNumber = room.PersonalAccountNumber;
            apiItem.ResidentCount = room.ResidentCount;
            apiItem.Area = room.Area;
            apiItem.Type = room.Type;

            // MeasurePoints is an array, and its Length presets the list capacity. When null, the
            // API property stays unset rather than empty.
            if (room.MeasurePoints != null)
            {
                List<MeasurePoint> measurePointList = new List<MeasurePoint>(room.MeasurePoints.Length);

                // Each item goes through ConvertToApiMeasurePoint, which also converts that
                // point's device and counter.
                foreach (Rallatro.Core.MeasurePoint item in room.MeasurePoints)
                    measurePointList.Add(ConvertToApiMeasurePoint(item));

                apiItem.MeasurePoints = measurePointList.ToArray();
            }

            // Counters follow the same pattern: null leaves the API property unset, and a null
            // entry throws.
            if (room.Counters != null)
            {
                List<NodeEquipment> equipmentList = new List<NodeEquipment>(room.Counters.Length);

                foreach (Rallatro.Core.NodeEquipment counter in room.Counters)
                    equipmentList.Add(ConvertToApiNodeEquipment(counter));

                apiItem.Counters = equipmentList.ToArray();
            }

            return apiItem;
        }

        /// <summary>
        /// Конвертировать объект ядра клиента (Customer) в объект представления клиента (Customer)
        /// </summary>
        /// <param name="customer">Объект ядра клиента (Customer)</param>
        public static Customer ConvertToApiCustomer(Rallatro.Core.Customer customer)
        {
            // Only Id, Title, IsNaturalPerson and VatId are copied. No other customer data reaches
            // the API object.
            if (customer == null) throw new ArgumentNullException("customer");

            Customer apiCustomer = new Customer();
            apiCustomer.Id = customer.Id;
            apiCustomer.Title = customer.Title;
            apiCustomer.IsNaturalPerson = customer.IsNaturalPerson;
            apiCustomer.VatId = customer.VatId;

            return apiCustomer;
        }

        /// <summary>
        /// Конвертировать объект ядра ответственного лица (Serviceman) в объект представления ответственного лица (Serviceman)
        /// </summary>
        /// <param name="serviceman">Объект ядра ответственного лица (Serviceman)</param>
        public static Serviceman ConvertToApiServiceman(Rallatro.Core.Serviceman serviceman)
        {
            if (serviceman == null) throw new ArgumentNullException("serviceman");

            // Only Id and Name are transferred.
            Serviceman apiServiceman = new Serviceman();
            apiServiceman.Id = serviceman.Id;
            apiServiceman.Name = serviceman.Name;

            return apiServiceman;
        }

        /// <summary>
        /// Конвертировать объект ядра организации (ServiceCompany) в объект представления организации (ServiceCompany)
        /// </summary>
        /// <param name="serviceCompany">Объект ядра организации (ServiceCompany)</param>
        public static ServiceCompany ConvertToApiServiceCompany(Rallatro.Core.ServiceCompany serviceCompany)
        {
            if (serviceCompany == null) throw new ArgumentNullException("serviceCompany");

            // Only Id and Title are transferred.
            ServiceCompany apiServiceCompany = new ServiceCompany();
            apiServiceCompany.Id = serviceCompany.Id;
            apiServiceCompany.Title = serviceCompany.Title;

            return apiServiceCompany;
        }
    }
}
