using Garrora.Data.SchemaManagement.Schemas;

namespace Garrora.Data.X.Interfaces
{
    /// <summary>
    /// A database view that can be created and dropped against a given connection.
    /// </summary>
    public interface IXView
    {
        string GetDBTableName { get; }

        /// <summary>
        /// As at October 2019 should use the GetConnectionString extension method but left this call in here to
        /// ensure no where else is referencing XGarroraBase CreateView()
        /// </summary>
        void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour);

        /// <summary>
        /// CreateView1 and CreateView2 take the same arguments as CreateView.
        /// </summary>
        void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour);

        void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour);

        void DropView (string connectionSpec);


        SchemaBase GetSchema();
    }
}
