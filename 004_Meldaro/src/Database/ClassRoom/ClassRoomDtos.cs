namespace Meldaro.Database.ClassRoom
{
    /// <summary>
    /// Imported statically by ClassroomUtilService; the classroom rows themselves are
    /// Meldaro.Models.Database.Classroom.
    /// </summary>
    public static class ClassRoomDtos
    {
    }
}
