namespace CoreLib
{
    public delegate void ChangeNotificationHandler(TreeNodeEditor args);
}
