namespace ValdaRen.Manager.ServiceManager { class ApplyJobRequestParam { public ApplyJobRequestParam(int id) { } } }
