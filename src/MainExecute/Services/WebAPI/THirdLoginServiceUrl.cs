namespace Q.MainExecute.Services.WebAPI
{
}
