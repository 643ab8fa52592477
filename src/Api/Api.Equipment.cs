namespace Rallatro.Web.Api
{
    /// <summary>
    /// Plain data carrier returned by the API, serialized as it stands.
    /// </summary>
    public class EquipmentModel
    {
        /// <summary>
        /// Идентификатор модели оборудования.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Название модели оборудования.
        /// </summary>
        public string Title { get; set; }
    }
}
