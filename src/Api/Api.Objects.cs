/*
 * Plain data types that make up the object graph returned to API clients, with no behaviour of
 * their own. A Node carries its Rooms, its Customer, Serviceman and ServiceCompany, and a
 * NodeSytemsInformation whose MeasurePoints array lists the measure points of its systems. Each
 * MeasurePoint links a Device, which names its DeviceType, and a Counter of type NodeEquipment.
 * Room repeats this pattern with its own MeasurePoints and Counters arrays.
 */
using Rallatro.Communal;
using Rallatro.Core;

namespace Rallatro.Web.Api
{
    /// <summary>
    /// Точка учета.
    /// </summary>
    public class MeasurePoint
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string FullTitle { get; set; }
        public string Address { get; set; }
        public SystemType SystemType { get; set; }
        public MeasurePointType Type { get; set; }
        /// <summary>
        /// Nullable, so a point without a number is told apart from number zero.
        /// </summary>
        public int? Number { get; set; }
        public string Comment { get; set; }
        public MeasurePointState State { get; set; }
        public bool IsDoublePipeHotWaterSystem { get; set; }
        public bool IsTwoChannels { get; set; }
        /// <summary>
        /// Device and Counter are references to nested objects and stay null until set.
        /// </summary>
        public Device Device { get; set; }
        public NodeEquipment Counter { get; set; }
    }

    /// <summary>
    /// Тип прибора учета.
    /// </summary>
    public class DeviceType
    {
        public string Model { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// Прибор учета.
    /// </summary>
    public class Device
    {
        public string SerialNumber { get; set; }
        public DeviceType DeviceType { get; set; }
    }

    /// <summary>
    /// Оборудование объекта учета (счетчик).
    /// </summary>
    public class NodeEquipment
    {
        public string SerialNumber { get; set; }
        public EquipmentModel Model { get; set; }
    }

    /// <summary>
    /// Объект учета.
    /// </summary>
    public class Node
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Address { get; set; }
        public NodeType Type { get; set; }
        /// <summary>
        /// Nullable in the same way as MeasurePoint.Number.
        /// </summary>
        public int? Number { get; set; }
        public string Comment { get; set; }
        public string ResponsibleName { get; set; }
        public string ResponsiblePhone { get; set; }
        public Room[] Rooms { get; set; }
        public NodeSytemsInformation Systems { get; set; }
        public Customer Customer { get; set; }
        public Serviceman Serviceman { get; set; }
        public ServiceCompany ServiceCompany { get; set; }
    }

    /// <summary>
    /// Точки учета систем объекта учета.
    /// </summary>
    public class NodeSytemsInformation
    {
        /// <summary>
        /// The empty constructor leaves MeasurePoints null. The second constructor is a shortcut
        /// for wrapping an existing array.
        /// </summary>
        public NodeSytemsInformation() { }

        /// <summary>
        /// Stores the given array reference itself, so later changes to that array show through
        /// this object.
        /// </summary>
        public NodeSytemsInformation(MeasurePoint[] measurePoints)
        {
            MeasurePoints = measurePoints;
        }

        public MeasurePoint[] MeasurePoints { get; set; }
    }

    /// <summary>
    /// Помещение.
    /// </summary>
    public class Room
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string PersonalAccountNumber { get; set; }
        public int ResidentCount { get; set; }
        public double Area { get; set; }
        public RoomType Type { get; set; }
        /// <summary>
        /// A room can list its own measure points and counters, apart from the node-level Systems
        /// list.
        /// </summary>
        public MeasurePoint[] MeasurePoints { get; set; }
        public NodeEquipment[] Counters { get; set; }
    }

    /// <summary>
    /// Потребитель.
    /// </summary>
    public class Customer
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public bool IsNaturalPerson { get; set; }
        public string VatId { get; set; }
    }

    /// <summary>
    /// Обслуживающая организация.
    /// </summary>
    public class ServiceCompany
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
