//Como se da la direccion del servidor de juegos: host y puerto, o solo el nombre dns
public enum SFSProtocol
{
	direct,
	dns
}
