namespace Rallatro.Web.Api
{
    public class EquipmentModel
    {
        /// <summary>
        /// Идентификатор прибора.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Заводской номер прибора.
        /// </summary>
        public string Title { get; set; }
    }
}
