<%@ WebHandler Language="C#" Class="dalroTo.AJAXLoad, jalneraNavigation" %>
